/*
 * Holds the updater's saved settings: a version the user chose to skip, the auto-update and
 * user-data switches (both on by default), and the folder used for downloaded updates.
 */
using Brinevex.Pos.Core;
using System.IO;

namespace Brinevex.Pos.Updater
{
    [Configuration("Brinevex.Pos.Updater.properties")]
    public class Config : Configuration<Config>
    {
        public string SkipVersion { get; set; }

        public string GetDownloadPath()
        {
            return Path.Combine(ApplicationData.GetLocalApplicationDataDirectory(), "Updates");
        }

        public bool AutoUpdate { get; set; } = true;

        public bool SendUserData { get; set; } = true;
    }
}
