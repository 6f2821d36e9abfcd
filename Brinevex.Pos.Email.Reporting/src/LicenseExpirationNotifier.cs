/*
 * Decides whether to warn the user about the license and sets a license flag on other objects. The
 * product record is loaded lazily from LicenseManager and cached in a static field until
 * ClearLicenseCache is called. Product values are read by reflection, using property names set in
 * the static constructor. ShowLicenseNotification chooses between an expired-with-grace dialog, a
 * plain expiration dialog and an expiring-soon warning, each gated by Config switches.
 * ApplyLicenseStatus writes a boolean status property on a target, then invokes the continuation
 * with MatchResult.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Email.Reporting;
using Brinevex.Pos.Email.Reporting.Views.Dialogs;
using Brinevex.Realm;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System;
using System.Reflection;
using System.Windows;

internal partial class LicenseExpirationNotifier
{
    /// <summary>
    /// Null means not yet loaded or load failed; each read of Product retries LoadProduct while it
    /// stays null.
    /// </summary>
    private static LicensedProduct licensedProduct;
    private static readonly int gracePeriodDays;
    private static readonly int warningDaysOffset;
    private static readonly string gracePeriodPropertyName;
    private static readonly string expirationPropertyName;
    internal static readonly string LicenseStatusProperty;
    private static readonly string expiringMessageKey;
    private static readonly string expiringTitleKey;
    private static readonly string daysLeftMessageKey;

    /// <summary>
    /// Returns null when no license exists or loading throws.
    /// </summary>
    private static object Product
    {
        get
        {
            if ((object)licensedProduct == null)
                return LoadProduct();
            return (object)licensedProduct;
        }
    }

    /// <summary>
    /// Shows no dialog at all when there is no product.
    /// </summary>
    internal void ShowLicenseNotification()
    {
        object product = Product;
        if (product == null)
            return;
        // Expired branch: the expiration date is earlier than today's UTC date.
        if (GetValidityStatus().Equals(ComparisonHelper.MismatchResult))
        {
            object expiration = GetProductProperty(expirationPropertyName);
            if (IsNotTrial() && j().Equals(ComparisonHelper.MatchResult))
            {
                // The dialog waits a full day past expiration. With expiration at 1 Mar 00:00 it
                // appears only after 2 Mar 00:00 UTC, and not while the grace warning is hidden in
                // Config.
                if (!(((DateTime)expiration).AddDays(1.0) < DateTime.UtcNow) || IsGracePeriodWarningHidden())
                    return;
                // The end date shown is the expiration plus the product's own grace-period day
                // count.
                string message = string.Format(TranslationService.GetTranslation(expiringMessageKey), (object)((DateTime)expiration).AddDays((double)(int)GetProductProperty(gracePeriodPropertyName)).ToShortDateString());
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(CreateExpiringDialog(message, (DateTime)expiration, null));
            }
            else if (k().Equals(ComparisonHelper.MatchResult))
            {
                // This branch shows an end date of expiration plus the fixed seven-day
                // gracePeriodDays, rather than the product's value.
                if (IsGracePeriodWarningHidden())
                    return;
                string message = string.Format(TranslationService.GetTranslation(expiringMessageKey), (object)((DateTime)expiration).AddDays((double)gracePeriodDays).ToShortDateString());
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(CreateExpiringDialog(message, (DateTime)expiration, null));
            }
            else
            {
                // Any other expired state gets the expiration dialog unless error messages are
                // hidden in Config.
                if (((Config)Config.Instance).HideLicenseErrorMessage)
                    return;
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(CreateExpirationDialog());
            }
        }
        else
        {
            // License still valid: a warning appears only inside the window before expiration.
            if (!IsExpiringSoon())
                return;
            object expiration = GetProductProperty(expirationPropertyName);
            // Days left is the expiration minus today's UTC date; expiration 10 Mar on 7 Mar gives
            // 3.
            double daysLeft = ((DateTime)expiration).Subtract(DateTime.UtcNow.Date).TotalDays;
            string message = string.Format(TranslationService.GetTranslation(daysLeftMessageKey), (object)daysLeft, (object)((DateTime)expiration).ToShortDateString());
            // Non-trial licenses get the expiring dialog with today's date and a title, while
            // trials get a plain warning message box.
            if (IsNotTrial())
            {
                string title = TranslationService.GetTranslation(expiringTitleKey);
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(CreateExpiringDialog(message, DateTime.Today, title));
            }
            else
            {
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(message, TranslationService.GetTranslation(expiringTitleKey), MessageBoxButton.OK, DialogType.Warning);
            }
        }
    }

    /// <summary>
    /// When expired and a product is cached, the result comes from j or k depending on license
    /// type; otherwise it is the plain validity status.
    /// </summary>
    private static string GetLicenseStatus()
    {
        string status = GetValidityStatus();
        if (status.Equals(ComparisonHelper.MismatchResult) && (object)licensedProduct != null)
        {
            if (IsNotTrial())
                return j();
            return k();
        }
        return status;
    }

    internal void ClearLicenseCache()
    {
        // The next read of Product reloads from LicenseManager.
        licensedProduct = (LicensedProduct)null;
    }

    /// <summary>
    /// With the setting at 5 Mar 18:00, warnings stay hidden until that local time has passed.
    /// </summary>
    private static bool IsGracePeriodWarningHidden()
    {
        DateTime? warningUntil = ((Config)Config.Instance).HideGracePeriodWarningUntil;
        if (!warningUntil.HasValue)
            return false;
        warningUntil = ((Config)Config.Instance).HideGracePeriodWarningUntil;
        return warningUntil.Value >= DateTime.Now;
    }

    /// <summary>
    /// Non-trial products with a grace period above zero, and configurations hiding error messages,
    /// never get this warning. Otherwise it starts seven days before expiration, so expiration on
    /// 20 Mar warns from 13 Mar.
    /// </summary>
    private static bool IsExpiringSoon()
    {
        if (IsNotTrial() && HasGracePeriod())
            return false;
        if (((Config)Config.Instance).HideLicenseErrorMessage)
            return false;
        object warningStart = GetWarningStartDate(GetProductProperty(expirationPropertyName));
        return ComparisonHelper.CompareToStatus((object)DateTime.Today, warningStart).Equals(ComparisonHelper.MatchResult);
    }

    private static object GetWarningStartDate(object expirationDate)
    {
        return (object)((DateTime)expirationDate).AddDays((double)warningDaysOffset);
    }

    /// <summary>
    /// A license expiring today still counts as valid, because expiration equal to the date
    /// compares as a match.
    /// </summary>
    private static string GetValidityStatus()
    {
        if (IsValidOn(DateTime.UtcNow.Date))
            return ComparisonHelper.MatchResult;
        else
            return ComparisonHelper.MismatchResult;
    }

    private static bool IsValidOn(DateTime currentDate)
    {
        // Expiration is passed first, so a match means the expiration is on or after the given
        // date.
        return ComparisonHelper.CompareToStatus(GetProductProperty(expirationPropertyName), (object)currentDate).Equals(ComparisonHelper.MatchResult);
    }

    private static bool HasGracePeriod()
    {
        return (int)GetProductProperty(gracePeriodPropertyName) > 0;
    }

    private static bool IsNotTrial()
    {
        // A missing product counts as not trial.
        if ((object)licensedProduct == null)
            return true;
        else
            return !(((ProductBase)licensedProduct).LicenseType == LicenseType.Trial);
    }

    /// <summary>
    /// Looks up the named public property on the product's runtime type; returns null when there is
    /// no product.
    /// </summary>
    private static object GetProductProperty(string propertyName)
    {
        object product = Product;
        object value;
        if (product == null)
            value = (object)null;
        else
            value = product.GetType().GetProperty(propertyName).GetValue(Product, (object[])null);
        return value;
    }

    private static object LoadProduct()
    {
        if (!LicenseManager.LicenseExists)
            return (object)null;
        try
        {
            LicenseManager.Load();
            // TryGetProduct writes straight into the cache field, so a failed lookup leaves the
            // cache null.
            LicenseManager.TryGetProduct(i.a(15104), out licensedProduct);
            return (object)licensedProduct;
        }
        catch
        {
            return (object)null;
        }
    }

    private static void SetStatusProperty(object target)
    {
        bool flag = GetLicenseStatus().Equals(ComparisonHelper.MatchResult);
        // Sets the named instance property, public or not, to true when GetLicenseStatus gives
        // MatchResult; ReportScheduler passes itself as the target.
        target.GetType().GetProperty(GetStatusPropertyName(true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, (object)flag, (object[])null);
    }

    internal static void ApplyLicenseStatus(object target, Action<object> continueWithAction)
    {
        UpdateStatus(target);
        // The continuation always receives MatchResult, whatever flag was just written; callers
        // compare it with their own state.
        continueWithAction.Invoke((object)ComparisonHelper.MatchResult);
    }

    internal static void UpdateStatus(object target)
    {
        SetStatusProperty(target);
    }

    private static string GetStatusPropertyName(bool include)
    {
        // Every call in this class passes true.
        if (!include)
            return null;
        return LicenseStatusProperty;
    }

    private static IModalDialog CreateExpirationDialog()
    {
        return (IModalDialog)new LicenseExpirationDialog();
    }

    private static IModalDialog CreateExpiringDialog(string message, DateTime date, string title = null)
    {
        // A null or empty title falls back to the two-argument constructor.
        if (!string.IsNullOrEmpty(title))
            return (IModalDialog)new LicenseExpiringDialog(message, date, title);
        return (IModalDialog)new LicenseExpiringDialog(message, date);
    }

    static LicenseExpirationNotifier()
    {
        // One constant serves both the seven-day grace period and the seven-day warning lead
        // before expiration.
        int num = 7;
        gracePeriodDays = num;
        warningDaysOffset = -num;
        gracePeriodPropertyName = i.a(15339);
        expirationPropertyName = i.a(15359);
        LicenseStatusProperty = i.a(15300);
        expiringMessageKey = i.a(15306);
        expiringTitleKey = i.a(15286);
        daysLeftMessageKey = i.a(15263);
    }
}
