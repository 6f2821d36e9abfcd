using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.IO;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Handles application related operations
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        #region Fields

        /// <summary>
        /// Backups go first to the repository's default path and are then moved to the requested
        /// file.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<ApplicationService>();

        private ApplicationPropertyRepository repository = new ApplicationPropertyRepository();
        private BackupRepository backupRepository = new BackupRepository();

        /// <summary>
        /// The system repository is created only when OptimizeDatabase is first called.
        /// </summary>
        private Lazy<SystemRepository> sysRepository = new Lazy<SystemRepository>(() => new SystemRepository());

        #endregion
        
        #region Fields

        /// <summary>
        /// Static cache shared by all instances; it is filled only after the id has been read from
        /// the stored property.
        /// </summary>
        private static Guid? _applicationId;

        #endregion

        #region Private Methods

        private static string GetBackupDirPath()
        {
            return Path.Combine(ApplicationData.GetLocalApplicationDataDirectory(), "Data", "Backup", "MSSQL");
        }

        #endregion

        #region Public properties

        public string BackupFileExtension => ".bak";

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Adds new application property
        /// </summary>
        /// <param name="property">Property to add</param>
        /// <returns>True on success, false on failure</returns>
        public bool AddProperty(ApplicationProperty property)
        {
            return repository.Insert(property);
        }

        /// <summary>
        /// Gets application connected account email
        /// </summary>
        /// <returns>Account email</returns>
        public String GetAccountEmail()
        {
            var cfg = GetProperty("Application.User.Email");

            return cfg?.Value;
        }

        /// <summary>
        /// Gets unique application id
        /// </summary>
        /// <returns>Application id</returns>
        public Guid GetApplicationId()
        {
            // A newly generated id is stored but not cached, so the next call reads it back from
            // the store and caches it then.
            if (!_applicationId.HasValue)
            {
                var id = GetProperty("Application.Id")?.Value;

                if (string.IsNullOrEmpty(id))
                {
                    var guid = Guid.NewGuid();

                    AddProperty(new ApplicationProperty("Application.Id", guid.ToString()));

                    return guid;
                }
                else
                {
                    _applicationId = new Guid(id);
                }
            }

            return _applicationId.Value;
        }

        /// <summary>
        /// Gets status of current onboarding
        /// </summary>
        /// <returns>Current status</returns>
        public OnboardingStatus GetOnboardingStatus()
        {
            var status = GetProperty("Application.OnboardingStatus")?.Value;

            if(status == null)
            {
                return OnboardingStatus.NotCompleted;
            }

            int number = 0;

            // An unparsable value leaves number at 0; the cast never throws, so an unknown number
            // becomes an undefined enum value rather than NotStarted.
            int.TryParse(status, out number);

            try
            {
                return (OnboardingStatus)number;
            }
            catch
            {
                return OnboardingStatus.NotCompleted;
            }
        }

        /// <summary>
        /// Gets an application property
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>Application property</returns>
        public ApplicationProperty GetProperty(string name)
        {
            return repository.GetById(name);
        }

        /// <summary>
        /// Gets an application property for specified name or default value of unable to get property
        /// </summary>
        /// <param name="name">Name of property to get</param>
        /// <param name="defaultValue">Default property value</param>
        /// <returns>Application property</returns>
        public ApplicationProperty GetProperty(string name, string defaultValue)
        {
            return this.GetProperty(name) ??
                new ApplicationProperty(name, defaultValue);
        }

        /// <summary>
        /// Performs database backup
        /// </summary>
        /// <param name="path">Path of backup file</param>
        /// <returns>Backup result</returns>
        public BackupDatabaseResult BackupDatabase(string path = null)
        {
            var result = new BackupDatabaseResult();

            // Timestamp to the second, e.g. brinevex-db-backup-2024-01-31-14-05-09.bak; two
            // backups within the same second get the same name.
            var backupFile = $"brinevex-db-backup-{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}.bak";

            //No path provided, resolve default backup directory
            if (string.IsNullOrEmpty(path))
            {
                logger.Debug("Backup path not set. Using database directory.");

                var backupDir = GetBackupDirPath();

                System.IO.Directory.CreateDirectory(backupDir);

                path = Path.Combine(backupDir, backupFile);
            }

            if (logger.IsDebugEnabled)
            {
                logger.Info($"Backing up database to {path}.");
            }

            try
            {
                logger.Debug("Generating temp file path for backup file...");

                //Backup to temp path first
                var tempBackupFile = System.IO.Path.Combine(backupRepository.GetDefaultBackupPath(), backupFile);

                if(logger.IsDebugEnabled)
                {
                    logger.Debug($"Backing up database to temp path at {tempBackupFile}");
                }

                backupRepository.Backup(tempBackupFile);

                logger.Debug($"Backup completed. Checking if file exists and moving temp file to {path}");

                result.Success = true;
                // Path starts as the temp file, so if the move does not produce the target, the
                // caller still gets the location of the backup that exists.
                result.Path = tempBackupFile;

                //Move to desired target
                if (File.Exists(tempBackupFile))
                {
                    logger.Debug($"Temp file exists. Moving to {path}");

                    // File.Move throws if the target already exists; the catch then reports
                    // failure even though the backup itself was written.
                    System.IO.File.Move(tempBackupFile, path);

                    if (File.Exists(path))
                    {
                        result.Path = path;
                    }
                }
                else
                {
                    logger.Warning($"Unable to move backup file from \"{tempBackupFile}\" to \"{path}\"");
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);

                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Remove database records
        /// </summary>
        /// <param name="products">True to remove products</param>
        /// <param name="customers">True to remove customers</param>
        public void ResetDatabase(bool products, bool customers)
        {
            // A backup is taken before records are removed; when it fails, the reset throws and
            // removes nothing.
            var backupResult = BackupDatabase();

            if (!backupResult.Success)
            {
                throw new InvalidOperationException($"Database backup failed, records were not removed: {backupResult.ErrorMessage}");
            }

            backupRepository.ResetDatabase(products, customers);
        }

        /// <summary>
        /// Gets database connection string
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString()
        {
            return Connector.ConnectionString;
        }

        /// <summary>
        /// Optimizes database tables and indexes
        /// </summary>
        public void OptimizeDatabase()
        {
            sysRepository.Value.OptimizeDatabase();
        }

        #endregion
    }
}
