/*
 * Backs up the database once per newer program version when AutoBackup is on. The entry assembly
 * version is compared with the version stored in the Database.Backup.Version property. A backup
 * runs only when the running version is strictly higher. The property is then written whenever a
 * backup ran or no version was stored yet. On a first run, with no stored version, only the
 * version is recorded and no backup is made. Any exception is logged, and the task still moves on.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class BackupDatabaseTask : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Message => TranslationService.GetTranslation("Bootstrap.BackupDatabase");

        public override void Execute()
        {
            // With AutoBackup off, or no IApplicationService registered, the task goes straight to
            // ChooseTransition.
            if (ApplicationData.Instance.AutoBackup)
            {
                // Back up the database on each update
                var applicationService = BrinevexContainer.Resolve<IApplicationService>();

                if (applicationService != null)
                {
                    try
                    {
                        var versionProperty = applicationService.GetProperty("Database.Backup.Version");

                        var shouldCreateBackup = false;


                        if (!string.IsNullOrEmpty(versionProperty?.Value))
                        {
                            // A malformed stored value makes the Version constructor throw; the
                            // catch below logs it and skips both backup and property update.
                            var lastBackupVersion = new Version(versionProperty.Value);
                            shouldCreateBackup = Assembly.GetEntryAssembly().GetName().Version.CompareTo(lastBackupVersion) > 0;
                        }

                        // Only run if versions differ or backup not present yet
                        if (shouldCreateBackup)
                        {
                            applicationService.BackupDatabase(null);
                        }

                        // No versions were found, it means whole database has been backed up

                        if (shouldCreateBackup || string.IsNullOrEmpty(versionProperty?.Value))
                        {
                            applicationService.AddProperty(new ApplicationProperty("Database.Backup.Version", Assembly.GetEntryAssembly().GetName().Version.ToString()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, without the stack trace.
                        logger.Error(ex.Message);
                    }
                }
            }

            // Reached on every path, so a backup failure never stops the bootstrap.
            ChooseTransition();
        }
    }
}
