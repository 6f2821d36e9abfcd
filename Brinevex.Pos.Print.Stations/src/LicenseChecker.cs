/*
 * Decides from the print-stations product whether the module's content is licensed, and which
 * expiry or grace-period dialog to show. The product is loaded lazily through the Product property
 * and kept in a static field until ResetProduct clears it; its fields are read by name through
 * reflection. GetComparisonResult and StatusResolver turn the expiration date into OK or Error.
 * BindToDecorator pushes that result onto a control, and CheckAndNotify turns it into a dialog.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Stations;
using Brinevex.Pos.Print.Stations.Views.Dialogs;
using System;
using Brinevex.Realm;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System.Windows;
using System.Reflection;

internal partial class LicenseChecker
{
	const string IsContentEnabled = "IsContentEnabled";
	const string LicenseEndGracePeriodDays = "LicenseEndGracePeriodDays";
	const string LicenseExpirationDate = "LicenseExpirationDate";

	internal static readonly string fallbackPropertyName = "IsEnabled";
	internal static readonly string productExistsPropertyName = "ProductExists";

	/// <summary>
	/// Stays null when loading fails or no product is found, so every read of Product tries
	/// LoadProduct again.
	/// </summary>
	static LicensedProduct licensedProduct = null;

	/// <summary>
	/// Days added to the expiration date for the end date shown in the grace-period message when
	/// k() reports OK.
	/// </summary>
	static readonly int WarningPeriodDays = 7;
	/// <summary>
	/// Added to the expiration date, so the expiring-soon warning starts seven days before expiry.
	/// </summary>
	static readonly int ExpirationPeriodDays = -7;

	static object Product => licensedProduct ?? LoadProduct();

	internal void CheckAndNotify()
	{
		if (Product == null)
		{
			return;
		}

		var messagePart1 = "";
		var messagePart2 = "";

		if (GetComparisonResult().Equals(StatusResolver.ErrorStatus))
		{
			var productExpirationDate = GetProductData(LicenseExpirationDate);

			if (LicenseExists() && i().Equals(StatusResolver.OkStatus))
			{
				var licensedProductExpirationDate = (DateTime)productExpirationDate;
				// The dialog appears only once more than a day has passed since the expiration
				// moment, and not while the user has hidden grace warnings.
				if (!(licensedProductExpirationDate.AddDays(1) < DateTime.UtcNow) || IsGracePeriodShown())
				{
					return;
				}

				messagePart1 = TranslationService.GetTranslation("GracePeriodMessage");
				// The grace end shown is the expiration date plus the product's
				// LicenseEndGracePeriodDays; with 14 days, expiry on day D reads as day D+14.
				licensedProductExpirationDate = licensedProductExpirationDate.AddDays((int)GetProductData(LicenseEndGracePeriodDays));
				var message = String.Format(messagePart1, licensedProductExpirationDate.ToShortDateString());
				BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetLicenseExpiringDialog(message, (DateTime)productExpirationDate));
				return;
			}

			if (k().Equals(StatusResolver.OkStatus))
			{
				if (IsGracePeriodShown())
				{
					return;
				}

				messagePart1 = TranslationService.GetTranslation("GracePeriodMessage");
				var expirationFullDate = (DateTime)productExpirationDate;
				expirationFullDate = expirationFullDate.AddDays(WarningPeriodDays);
				var messageFull = string.Format(messagePart1, expirationFullDate.ToShortDateString());
				BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetLicenseExpiringDialog(messageFull, (DateTime)productExpirationDate));
				return;
			}

			if (Configuration<Config>.Instance.HideLicenseErrorMessage)
			{
				return;
			}

			BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetLicenseExpiredDialog());
			return;
		}

		// Not yet expired: warn only within the final seven days, as decided by
		// ShowExpirationMessage.
		if (!ShowExpirationMessage())
		{
			return;
		}

		var expirationDate = GetProductData(LicenseExpirationDate);
		var expirationDateToSet = (DateTime)expirationDate;
		// Days from today's UTC date to expiry; an expiry at midnight three days ahead gives 3.
		var daysLeft = (expirationDateToSet.Subtract(DateTime.UtcNow.Date)).TotalDays;
		messagePart2 = string.Format(TranslationService.GetTranslation("LicenseExpiringSoonMessage"), daysLeft, expirationDateToSet.ToShortDateString());

		// When the cached product has the Expression license type, a plain warning box replaces
		// the grace-period dialog.
		if (!LicenseExists())
		{
			BrinevexContainer.Resolve<IDialogService>().ShowDialog(messagePart2, TranslationService.GetTranslation("ApplicationExpiringSoon"), MessageBoxButton.OK, DialogType.Warning);
			return;
		}
		var messag = TranslationService.GetTranslation("ApplicationExpiringSoon");
		BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetLicenseExpiringDialog(messag, messagePart2));
	}

	private static string GetLicenseType()
	{
		string value = GetComparisonResult();

		// GetComparisonResult has already read the product through Product, so the cached field
		// reflects any load it triggered.
		if (value.Equals(StatusResolver.ErrorStatus) && licensedProduct != null)
		{
			value = LicenseExists() ? i() : k();
		}
		return value;
	}

	internal void ResetProduct()
	{
		licensedProduct = null;
	}

	private static bool IsGracePeriodShown()
	{
		if (Configuration<Config>.Instance.HideGracePeriodWarningUntil != null)
		{
			return (DateTime)Configuration<Config>.Instance.HideGracePeriodWarningUntil >= DateTime.Now;
		}
		return false;
	}

	private static bool ShowExpirationMessage()
	{
		// Suppressed for non-Expression licenses that carry a positive LicenseEndGracePeriodDays,
		// or when the user hid license errors.
		if ((LicenseExists() && IsProductExist()) || Configuration<Config>.Instance.HideLicenseErrorMessage)
		{
			return false;
		}
		object value = GetProductExpirationDate(GetProductData(LicenseExpirationDate));
		// OK once today's local date reaches seven days before expiry.
		return StatusResolver.CompareStatus(DateTime.Today, value).Equals(StatusResolver.OkStatus);
	}

	private static object GetProductExpirationDate(object date)
	{
		return ((DateTime)date).AddDays(ExpirationPeriodDays);
	}

	private static string GetComparisonResult()
	{
		DateTime utcNow = DateTime.UtcNow;
		if (!Equals(utcNow.Date))
		{
			return StatusResolver.ErrorStatus;
		}
		return StatusResolver.OkStatus;
	}

	private static bool Equals(DateTime date)
	{
		return StatusResolver.CompareStatus(GetProductData(LicenseExpirationDate), date).Equals(StatusResolver.OkStatus);
	}

	private static bool IsProductExist()
	{
		return (int)GetProductData(LicenseEndGracePeriodDays) > 0;
	}

	private static bool LicenseExists()
	{
		LicensedProduct val = licensedProduct;
		// With no cached product this reports true, so an unloaded license counts as not
		// Expression.
		if (val == null)
		{
			return true;
		}
		return !((ProductBase)val).LicenseType.Equals(LicenseType.Expression);
	}

	private static object GetProductData(string fieldName)
	{
		if (Product != null)
		{
			Type type = Product.GetType();
			PropertyInfo property = type.GetProperty(fieldName);
			return property.GetValue(Product, null);
		}
		return null;
	}

	private static IModalDialog GetLicenseExpiringDialog(string messagePart1, string messagePart2)
	{
		// messagePart2 becomes the dialog's message and messagePart1 is passed last;
		// CheckAndNotify supplies the title text as messagePart1.
		return new LicenseGracePeriodDialog(messagePart2, DateTime.Today, messagePart1);
	}

	private static object LoadProduct()
	{
		object result;
		if (LicenseManager.LicenseExists)
		{
			try
			{
				LicenseManager.Load();
				// A missing product leaves licensedProduct null; any exception from loading is
				// swallowed and also yields null.
				LicenseManager.TryGetProduct("print-stations", out licensedProduct);
				return licensedProduct;
			}
			catch
			{
				result = null;
				return result;
			}
		}
		result = null;
		return result;
	}

	internal static void BindToDecorator(object decorator)
	{
		BindProperty(decorator, IsContentEnabled);
	}

	internal static void BindProperty(object i, string enabled)
	{
		// Only the exact name IsContentEnabled targets that property; any other name writes the
		// control's IsEnabled instead.
		var flag = enabled.Equals(IsContentEnabled);
		SetControlValueByEnabled(i, flag);
	}

	private static void SetControlValueByEnabled(object i, bool isEnabled)
	{
		// True only when the license check reports OK, including an OK from i() or k() after
		// expiry.
		bool keyValue = GetLicenseType().Equals(StatusResolver.OkStatus);

		i.GetType().GetProperty(GetPropertyName(isEnabled))
			.SetValue(i, keyValue, null);

		if (isEnabled)
		{
			i.GetType().GetProperty(productExistsPropertyName)
				.SetValue(i, Product != null, null);
		}
	}

	private static string GetPropertyName(bool isEnabled) => isEnabled ? IsContentEnabled : fallbackPropertyName;

	private static IModalDialog GetLicenseExpiredDialog()
	{
		return new LicenseExpirationDialog();
	}

	private static IModalDialog GetLicenseExpiringDialog(string messagePart1, DateTime expirationDate)
	{
		return new LicenseGracePeriodDialog(messagePart1, expirationDate);
	}
}
