/*
 * User settings tied to Config.xml that let LicenseChecker suppress its grace-period and
 * license-error dialogs.
 */
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.Print.Stations
{
    [ConfigurationAttribute("Config.xml")]
    public class Config : Configuration<Config>
    {
        public DateTime? HideGracePeriodWarningUntil { get; set; }

        public bool HideLicenseErrorMessage { get; set; }
    }
}
