/*
 * Starts the local SQLite-backed data store: registers a SQLite connection type with FastReport,
 * registers one instance of each local service in the container, and wires automatic database
 * backup. Backups run at start in a background worker and at application exit through the Exit
 * event. A settings-changed subscription re-evaluates the exit hook each time settings change.
 * Each backup goes through the registered application service, then may delete old backup files in
 * the configured directory. Initialize needs Application.Current to exist, since the backup wiring
 * uses its Exit event.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using System;
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Services;
using Brinevex.Pos.Facade.Services.Impl;
using FastReport.Utils;
using System.Collections.Concurrent;
using System.IO;
using Brinevex.Pos.Facade;
using FastReport.Data;
using System.ComponentModel;
using Brinevex.Common.Logging;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using Brinevex.Modularity.Infrastructure.Events;
using System.IO.Compression;

namespace Brinevex.Storage.Local
{
    [Module(Name = "Brinevex.Storage.Local")]
    public class LocalStorageModule : IModule
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void Initialize()
        {
            logger.Info("Initializing Brinevex Lite data store");

            // Lets FastReport reports use SQLite data connections.
            FastReport.Utils.RegisteredObjects.AddConnection(typeof(FastReport.Data.SQLiteDataConnection));

            // Services must be registered before any backup runs, because RunAutoDatabaseBackup
            // resolves IApplicationService from the container.
            InitializeServices();

            InitializeAutomaticBackup();

            // Re-runs the exit-hook wiring on every settings change, so turning auto backup or
            // backup-on-close on or off takes effect without a restart.
            EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Subscribe(OnSettingsChanged);

            // Run automatic backup on start
            if (Configuration<Config>.Instance.AutoBackup.IsEnabled && Configuration<Config>.Instance.AutoBackup.BackupOnStart)
            {
                logger.Info("Creating auto database backup on application start...");

                // The start-up backup runs on a worker thread, so Initialize returns without
                // waiting for the copy.
                using (var bw = new System.ComponentModel.BackgroundWorker())
                {
                    // Backup database in background
                    bw.DoWork += (sender, e) =>
                    {
                        RunAutoDatabaseBackup();
                    };

                    bw.RunWorkerAsync();
                }
            }
        }

        private void InitializeAutomaticBackup()
        {
            // Detaching first keeps the handler attached at most once however often settings
            // change; it is attached again only while both auto backup and backup-on-close are on.
            Application.Current.Exit -= OnApplicationExit;

            if (Configuration<Config>.Instance.AutoBackup.IsEnabled && Configuration<Config>.Instance.AutoBackup.BackupOnClose)
            {
                Application.Current.Exit += OnApplicationExit;
            }
        }

        private void OnSettingsChanged(SettingsChangedPayload obj)
        {
            InitializeAutomaticBackup();
        }

        /// <summary>
        /// Any failure in directory creation, the backup or the cleanup is logged and swallowed, so
        /// a failed backup never escapes into start-up or exit.
        /// </summary>
        private void RunAutoDatabaseBackup()
        {
            try
            {
                var applicationService = BrinevexContainer.Resolve<IApplicationService>();

                // Stays null when no directory is configured, and BackupDatabase then picks its
                // own location.
                string backupFilePath = null;

                if (!string.IsNullOrEmpty(Configuration<Config>.Instance.AutoBackup.DirectoryPath))
                {
                    if (!Directory.Exists(Configuration<Config>.Instance.AutoBackup.DirectoryPath))
                    {
                        logger.Debug("Auto backup directory is missing. Creating backup directory.");
                        Directory.CreateDirectory(Configuration<Config>.Instance.AutoBackup.DirectoryPath);
                    }

                    // Example: with extension ".db" a name looks like
                    // brinevex-auto-backup-2024-03-05-18-30-00.db; seconds in the stamp keep start
                    // and close backups apart.
                    backupFilePath = Path.Combine(Configuration<Config>.Instance.AutoBackup.DirectoryPath, $"brinevex-auto-backup-{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}{applicationService.BackupFileExtension}");
                }

                logger.Debug("Backing up database to $" + (backupFilePath ?? "default location") + ".");

                // Back up database
                applicationService.BackupDatabase(backupFilePath);

                // Remove old backups
                if (Configuration<Config>.Instance.AutoBackup.RemoveOldFiles && Configuration<Config>.Instance.AutoBackup.DaysToKeep > 0 && !string.IsNullOrEmpty(Configuration<Config>.Instance.AutoBackup.DirectoryPath))
                {
                    // Example: with DaysToKeep 10, a run at noon deletes files last written before
                    // noon ten days earlier. The match is by backup extension only, so any file
                    // with that extension in the folder counts, not just auto backups, and files
                    // in the default location are never pruned here.
                    logger.Debug($"Cleaning up backups older them {Configuration<Config>.Instance.AutoBackup.DaysToKeep} days.");

                    var filesToDelete = Directory.GetFiles(Configuration<Config>.Instance.AutoBackup.DirectoryPath, "*" + applicationService.BackupFileExtension)
                        .Select(f => new FileInfo(f))
                        .Where(f => f.LastWriteTime < DateTime.Now.AddDays(-Configuration<Config>.Instance.AutoBackup.DaysToKeep))
                        .ToList();

                    // The list is built before deleting; an error on one file stops the remaining
                    // deletions and is caught below.
                    filesToDelete.ForEach(f => f.Delete());
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // Detaches itself before backing up, so this handler runs once per attachment; the
            // backup runs synchronously, so exit waits for it.
            Application.Current.Exit -= OnApplicationExit;

            logger.Info("Creating auto database backup on application close...");

            RunAutoDatabaseBackup();
        }

        /// <summary>
        /// Registers a new instance of each service. Void, template and credit services receive
        /// repositories created here through SQLiteRepositoryInitializer, bound to the default
        /// database file.
        /// </summary>
        private void InitializeServices()
        {
            logger.Debug("Registering IConnectionService.");

            BrinevexContainer.Register<IConnectionService>(new ConnectionService());

            logger.Debug("Registering IProductService.");
            BrinevexContainer.Register<IProductService>(new ProductService());

            logger.Debug("Registering IUserService.");
            BrinevexContainer.Register<IUserService>(new UserService());

            logger.Debug("Registering IFloorPlanService.");
            BrinevexContainer.Register<IFloorPlanService>(new FloorPlanService());

            logger.Debug("Registering IOrderService.");
            BrinevexContainer.Register<IOrderService>(new OrderService());

            logger.Debug("Registering IDocumentService.");
            BrinevexContainer.Register<IDocumentService>(new DocumentService());

            logger.Debug("Registering ICustomerService.");
            BrinevexContainer.Register<ICustomerService>(new CustomerService());

            logger.Debug("Registering ICashRegisterService.");
            BrinevexContainer.Register<ICashRegisterService>(new CashRegisterService());

            logger.Debug("Registering IMigrationService.");
            BrinevexContainer.Register<IMigrationService>(new MigrationService());

            logger.Debug("Registering IPrinterProviderService.");
            BrinevexContainer.Register<IPrinterProviderService>(new PrinterProviderService());

            logger.Debug("Registering ICompanyService.");
            BrinevexContainer.Register<ICompanyService>(new CompanyService());

            logger.Debug("Registering IReportingService.");
            BrinevexContainer.Register<IReportingService>(new ReportingService());

            logger.Debug("Registering IApplicationService.");
            BrinevexContainer.Register<IApplicationService>(new ApplicationService());

            logger.Debug("Registering IApplicationService.");
            BrinevexContainer.Register<IVoidService>(new VoidService(SQLiteRepositoryInitializer.Init<Storage.Local.Data.VoidedItemRepository>()));

            logger.Debug("Registering ITemplateService.");
            BrinevexContainer.Register<ITemplateService>(new TemplateService(SQLiteRepositoryInitializer.Init<Storage.Local.Data.TemplateRepository>()));

            logger.Debug("Registering IDocumentNumberService.");
            BrinevexContainer.Register<IDocumentNumberService>(new DocumentNumberService());

            logger.Debug("Registering ICreditService.");
            BrinevexContainer.Register<ICreditService>(new CreditService(SQLiteRepositoryInitializer.Init<Storage.Local.Data.CreditRepository>()));
        }
    }
}
