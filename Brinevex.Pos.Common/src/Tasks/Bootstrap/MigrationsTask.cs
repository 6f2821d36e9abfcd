/*
 * Brings the database schema up to date by running migration.exe from the application root
 * directory. The process gets the argument up, followed by any arguments the IMigrationService
 * supplies. Its standard output is captured and logged. A non-zero exit code is logged and
 * published as a critical notification. A missing executable only logs a warning. Startup
 * continues in every case.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class MigrationsTask : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Message => TranslationService.GetTranslation("Bootstrap.Migrations");

        public override void Execute()
        {
            var migrationExecutablePath = Path.Combine(ApplicationData.Instance.RootDirectory, "migration.exe");

            if (File.Exists(migrationExecutablePath))
            {
                var migrationProcess = new Process();

                // Arguments become "up" followed by a space and GetMigrationArguments' text when
                // an IMigrationService is registered, or just "up" when it is not.
                var arguments = "up";

                var migrationService = BrinevexContainer.Resolve<IMigrationService>();

                if (migrationService != null)
                {
                    arguments += $" {migrationService.GetMigrationArguments()}";
                }

                // UseShellExecute must be false for RedirectStandardOutput to work; the window
                // style and CreateNoWindow keep the console hidden.
                migrationProcess.StartInfo = new ProcessStartInfo
                {
                    FileName = migrationExecutablePath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    Arguments = arguments,
                    CreateNoWindow = true
                };
                
                migrationProcess.Start();

                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child while this thread waits for it.
                var output = migrationProcess.StandardOutput.ReadToEnd();

                // This blocks the calling thread until the migration process ends.
                migrationProcess.WaitForExit();

                var exitCode = migrationProcess.ExitCode;

                if (!string.IsNullOrEmpty(output))
                {
                    logger.Debug(output);
                }

                // A non-zero exit code only raises a critical notification; startup still
                // continues.
                if (exitCode != 0)
                {
                    logger.Error($"Migrations failed. Exit code {exitCode}.\nExecution log: {output}");

                    EventAggregator.Instance
                        .GetEvent<NotificationEvent>()
                        .Publish(new Notification(TranslationService.GetTranslation("Bootstrap.Migrations.Failed"), NotificationMessageType.Critical));
                }
            }
            else
            {
                // Without the executable, no migration runs and no notification is raised; only a
                // warning is logged.
                logger.Warning("Unable to locate migration.exe. Expected path: " + migrationExecutablePath);
            }

            // Reached whether migrations succeeded, failed or were skipped.
            ChooseTransition();
        }
    }
}
