/*
 * Checks the license of this module's product and decides what to show or allow as its end date
 * nears or passes. The product is loaded lazily from the Realm license store into a static field,
 * so every instance shares it until Reset clears it. The instance Validate picks a dialog after
 * bootstrap, while the static Validate gates an action by running it or throwing. After
 * ValidUntil, a paid license still works for its product's GracePeriod days, a trial for seven
 * days.
 */
using Brinevex.Common;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using System;
using System.Windows;

namespace Brinevex.Networking
{
    internal class LicenseManager
    {
        /// <summary>
        /// Days added to ValidUntil before the grace warning shows; with 0, any time after the end
        /// date qualifies.
        /// </summary>
        private const double GRACE_PERIOD = 0;

        private static readonly int DEVELOPMENT_VALID_DAYS = 7;

        /// <summary>
        /// Negative so that adding it moves ValidUntil back a week, to where the expiring warning
        /// starts.
        /// </summary>
        private static readonly int EXPIRING_WARNING_DAYS = -7;

        private static readonly string ValidUntil = @"ValidUntil";

        private static readonly string GracePeriod = @"GracePeriod";

        private static LicensedProduct _currentLicense;

        private static object LicenseProduct
        {
            get
            {
                if (_currentLicense == null)
                {
                    return GetCurrentLicense();
                }

                return _currentLicense;
            }
        }

        /// <summary>
        /// Past ValidUntil, the order of checks matters: a paid license in grace gets a warning, a
        /// trial within seven days gets one, and everything else gets the expired dialog.
        /// </summary>
        public void Validate()
        {
            if (IsValid == ExpirationEnum.lower)
            {
                // Check grace period
                object validUntil = GetLicenseProperty(ValidUntil);

                // A paid license past grace and a trial past seven days both fall to the final
                // else; a paid license in grace whose warning is hidden leaves here with nothing
                // shown.
                if (IsLicense() && IsInGracePeriod().Equals(ExpirationEnum.ok))
                {
                    if (validUntil is DateTime validUntilDate && validUntilDate.AddDays(GRACE_PERIOD) < DateTime.UtcNow && !ShouldHideGracePeriodWarning())
                    {
                        string message = TranslationService.GetTranslation(@"Brinevex:Licensing:Messages:LicenseExpired");
                        // ValidUntil on the 1st with GracePeriod 14 shows the 15th, the last day
                        // IsInGracePeriod still accepts.
                        message = string.Format(message, (validUntilDate.AddDays((int)GetLicenseProperty(GracePeriod))).ToShortDateString());

                        BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetWarningDialog(message, validUntilDate));
                        return;
                    }
                }
                else if (IsInDevelopmentPeriod().Equals(ExpirationEnum.ok))
                {
                    if (ShouldHideGracePeriodWarning())
                    {
                        return;
                    }
                    string message = TranslationService.GetTranslation(@"Brinevex:Licensing:Messages:LicenseExpired");
                    message = string.Format(message, ((DateTime)validUntil).AddDays(DEVELOPMENT_VALID_DAYS).ToShortDateString());

                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetWarningDialog(message, (DateTime)validUntil));
                    return;
                }
                else
                {
                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetLicenseExpiredDialog());
                    return;
                }
            }
            else if (IsExpiring())
            {
                object validUntil = GetLicenseProperty(ValidUntil);

                // Days left: ValidUntil on the 15th and today the 10th gives 5.
                var days = ((DateTime)validUntil).Subtract(DateTime.UtcNow.Date).TotalDays;

                string message = TranslationService.GetTranslation(@"Brinevex:Licensing:Messages:LicenseExpiring");
                message = String.Format(message, days, ((DateTime)validUntil).ToShortDateString());



                // Trials get a plain message box; paid licenses reach here only without a grace
                // period and get the expiring dialog.
                if (IsLicense() == false)
                {
                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(message, TranslationService.GetTranslation(@"Brinevex:Licensing:Messages:LicenseExpiringTitle"), MessageBoxButton.OK, DialogType.Warning);
                }
                else
                {
                    var title = TranslationService.GetTranslation(@"Brinevex:Licensing:Messages:LicenseExpiringTitle");
                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(GetWarningDialog(message, DateTime.Today, title));
                }
            }
        }

        /// <summary>
        /// Compares with local time; no stored date, or one already past, means warnings show.
        /// </summary>
        private bool ShouldHideGracePeriodWarning()
        {
            if (Config.Instance.HideGracePeriodWarningUntil.HasValue)
            {
                return Config.Instance.HideGracePeriodWarningUntil.Value >= DateTime.Now;
            }

            return false;
        }

        public void Reset()
        {
            _currentLicense = null;
        }

        /// <summary>
        /// False for paid licenses with a grace period; otherwise true from seven days before
        /// ValidUntil, so ValidUntil on the 15th warns from the 8th.
        /// </summary>
        private bool IsExpiring()
        {

            if (IsLicense() && HasGracePeriod())
            {
                return false;
            }

            var validUntil = GetExpiringWarningDate(GetLicenseProperty(ValidUntil));
            return LicenseComparer.Compare(DateTime.Today, validUntil).Equals(ExpirationEnum.ok);
        }

        private static object GetExpiringWarningDate(object validUntil)
        {
            return ((DateTime)validUntil).AddDays(EXPIRING_WARNING_DAYS);
        }

        /// <summary>
        /// Runs callback when the license is current, a trial is within its seven extra days, or a
        /// paid license is within grace; otherwise throws InvalidLicenseException without calling
        /// it.
        /// </summary>
        public static void Validate(Action callback)
        {
            ExpirationEnum validation = IsValid;
            var isLicense = IsLicense();

            if (validation == ExpirationEnum.ok || (isLicense == false && IsInDevelopmentPeriod() == ExpirationEnum.ok) || (isLicense && IsInGracePeriod() == ExpirationEnum.ok))
            {
                callback.Invoke();
                return;
            }

            throw LicenseComparer.CreateException(TranslationService.GetTranslation(@"Brinevex:Licensing:Exceptions:LicensePeriodExpired"));
        }

        private static bool HasGracePeriod()
        {
            return ((int)GetLicenseProperty(GracePeriod) > 0);
        }

        private static ExpirationEnum IsValid
        {
            get
            {
                if (IsValidAt(DateTime.UtcNow.Date) == false)
                {
                    return ExpirationEnum.lower;
                }

                return ExpirationEnum.ok;
            }
        }

        /// <summary>
        /// True when ValidUntil is on or after date; the period checks move date back rather than
        /// moving ValidUntil.
        /// </summary>
        private static bool IsValidAt(DateTime date)
        {
            var validUntil = GetLicenseProperty(ValidUntil);
            return LicenseComparer.Compare(validUntil, date).Equals(ExpirationEnum.ok);
        }

        private static ExpirationEnum IsInGracePeriod()
        {
            DateTime date = DateTime.UtcNow.Date;

            // ValidUntil on the 10th, GracePeriod 14, today the 20th checks the 10th against the
            // 6th and passes; on the 25th it checks against the 11th and fails.
            if (IsValidAt(date.AddDays(-(int)GetLicenseProperty(GracePeriod))) == false)
            {
                return ExpirationEnum.lower;
            }
            return ExpirationEnum.ok;
        }

        private static ExpirationEnum IsInDevelopmentPeriod()
        {
            // Paid licenses never get the development period.
            if (IsLicense() == false)
            {
                DateTime date = DateTime.UtcNow.Date;

                if (IsValidAt(date.AddDays(-DEVELOPMENT_VALID_DAYS)))
                {
                    return ExpirationEnum.ok;
                }
            }
            return ExpirationEnum.lower;
        }

        /// <summary>
        /// Reads the named property by reflection from the product's runtime type; callers cast
        /// ValidUntil to DateTime and GracePeriod to int.
        /// </summary>
        private static object GetLicenseProperty(string property)
        {
            LicenseProduct.ThrowIfNull();

            return LicenseProduct.GetType().GetProperty(property).GetValue(LicenseProduct, null);

        }

        private static IModalDialog GetLicenseExpiredDialog()
        {
            return new Views.Dialogs.LicenseExpirationDialog();
        }

        private static IModalDialog GetWarningDialog(string message, DateTime validUntil, string title = null)
        {
            if (title is null)
            {
                return new Views.Dialogs.LicenseExpiringDialog(message, validUntil);
            }
            return new Views.Dialogs.LicenseExpiringDialog(message, validUntil, title);
        }

        /// <summary>
        /// Loads the store, then fetches the product by the same id as ModuleId in lowercase; the
        /// out argument fills the cache directly.
        /// </summary>
        private static object GetCurrentLicense()
        {
            Brinevex.Realm.Client.LicenseManager.Load();
            Brinevex.Realm.Client.LicenseManager.TryGetProduct(@"0f090852-bb69-4855-9009-ec7e941537c3", out _currentLicense);
            return _currentLicense;
        }

        private static bool IsLicense()
        {
            LicenseProduct.ThrowIfNull();

            // Anything other than Trial counts as a paid license; reading LicenseProduct first
            // loads the cache that is read here.
            return _currentLicense.LicenseType != LicenseType.Trial;
        }
    }
}
