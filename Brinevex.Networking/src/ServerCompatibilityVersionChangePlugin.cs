/*
 * Reports whether the database comes from a newer program version: Initialize compares the entry
 * assembly's version with the stored Database.Backup.Version property and raises Validated once
 * with the result.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Attributes;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;
using System;
using System.Reflection;

namespace Brinevex.Networking
{
    [VersionChange]
    public class ServerCompatibilityVersionChangePlugin : IVersionChangePlugin
    {
        public event EventHandler<VersionValidatedEventArgs> Validated;

        public void Initialize()
        {
            if (IsRunningOlderVersion(out Version version))
            {
                // The first argument false marks the version check as failed; the message shows the
                // database's version.
                Validated?.Invoke(this, new VersionValidatedEventArgs(false, global::System.String.Format(TranslationService.GetTranslation("Bootstrap.Compatibility.Errors.OlderVersion"), version)));
            }
            else
            {
                Validated?.Invoke(this, new VersionValidatedEventArgs(true));
            }
        }

        private static bool IsRunningOlderVersion(out Version version)
        {
            // A missing service, a missing property or a value that cannot be parsed makes
            // TryParse fail, so the check passes.
            var server = BrinevexContainer.Resolve<IApplicationService>()?.GetProperty(@"Database.Backup.Version");

            if (Version.TryParse(server?.Value, out version))
            {
                var local = Assembly.GetEntryAssembly().GetName().Version;
                // Older only when strictly lower: local 2.1 against stored 2.3 fails, and equal
                // versions pass.
                return local.CompareTo(version) < 0;
            }

            return false;
        }
    }
}
