/*
 * Stores application-wide named properties in a SQLite table and exposes database maintenance:
 * backup, reset and vacuum. Properties are cached in a dictionary loaded in full on the first
 * read. Inserts update that cache once it exists, and misses fall through to the repository. The
 * application id comes from one such property and is kept in a static field. Backups go to a given
 * path or to a timestamped file in a Backup folder beside the database.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Common.Helpers;
using System.Reflection;
using Brinevex.Common.Logging;
using System.IO;
using Brinevex.Pos.Core;
using Brinevex.Storage.Local;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Storage.Local.Services
{
    public class ApplicationService : LocalService, IApplicationService
    {
        /// <summary>
        /// Shared by all instances; set only when an id was read back from storage.
        /// </summary>
        private static Guid? _applicationId;
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private ApplicationPropertyRepository repo;
        private Dictionary<string, ApplicationProperty> PROPERTIES;

        public ApplicationService() : base()
        {
            InitializeRepositories();
        }

        public ApplicationService(string dataFile) : base(dataFile)
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            this.repo = this.InitializeRepository<ApplicationPropertyRepository>();
        }

        public string BackupFileExtension
        {
            get
            {
                return ".db";
            }
        }

        public Guid GetApplicationId()
        {
            // A newly generated id is stored as a property but not cached here, so the next call
            // reads it back through GetProperty. A stored value that is not a valid GUID makes the
            // Guid constructor throw.
            if (!_applicationId.HasValue)
            {
                var appIdValue = GetProperty("Application.Id")?.Value;

                if (string.IsNullOrEmpty(appIdValue))
                {
                    var guid = Guid.NewGuid();

                    AddProperty(new ApplicationProperty("Application.Id", guid.ToString()));

                    return guid;
                }
                else
                {
                    _applicationId = new Guid(appIdValue);
                }
            }

            return _applicationId.Value;
        }

        public bool AddProperty(ApplicationProperty property)
        {
            // The cache changes only after a successful insert; a failed insert returns false and
            // leaves it unchanged.
            if (repo.Insert(property))
            {
                // Before the first read there is no cache: that read loads the row with the rest.
                if (PROPERTIES == null)
                {
                }
                else if (PROPERTIES.ContainsKey(property.Name))
                {
                    PROPERTIES[property.Name] = property;
                }
                else
                {
                    PROPERTIES.Add(property.Name, property);
                }

                return true;
            }

            return false;
        }

        public ApplicationProperty GetProperty(string name)
        {
            if (PROPERTIES == null)
            {
                // Keyed by Name; ToDictionary throws if two rows share a name.
                PROPERTIES = repo.All().ToDictionary(x => x.Name);
            }

            // A row found only in the repository is returned without being cached, so later
            // lookups of that name query the repository again.
            if (!PROPERTIES.ContainsKey(name))
            {
                // Check in case property was added in different app instance
                return this.repo.GetById(name);
            }
            else
            {
                return PROPERTIES[name];
            }
        }

        public ApplicationProperty GetProperty(string name, string defaultValue)
        {
            // Returns an unsaved property holding the default when none exists; nothing is
            // written.
            return GetProperty(name) ?? new ApplicationProperty(name, defaultValue);
        }

        public string GetAccountEmail()
        {
            return GetProperty("Application.User.Email")?.Value;
        }

        public OnboardingStatus GetOnboardingStatus()
        {
            var onboardingState = GetProperty("Application.OnboardingStatus")?.Value;

            if (onboardingState == null)
                return OnboardingStatus.NotCompleted;

            // Example: stored text "2" becomes (OnboardingStatus)2; text that does not parse
            // leaves status at 0.
            int status = 0;

            int.TryParse(onboardingState, out status);

            try
            {
                return (OnboardingStatus)status;
            }
            catch
            {
                return OnboardingStatus.NotCompleted;
            }
        }

        public BackupDatabaseResult BackupDatabase(string path)
        {
            // Example: for a database in folder D, a null or empty path becomes
            // D\Backup\brinevex-db-backup-yyyy-MM-dd-HH-mm-ss.db, and the Backup folder is created
            // if it is missing.
            if (string.IsNullOrEmpty(path))
            {
                logger.Info("Backup path not set. Using database directory.");

                var dbFile = new FileInfo(this.DatabaseFile);

                var backupDirectory = Path.Combine(dbFile.DirectoryName, "Backup");
                Directory.CreateDirectory(backupDirectory);

                path = Path.Combine(backupDirectory, $"brinevex-db-backup-{DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")}.db");
            }

            if (logger.IsInfoEnabled)
            {
                logger.Info("Backing up database to " + path + ".");
            }

            // The copy goes through RetryHelper; Success is reported as true whenever that call
            // returns without throwing.
            RetryHelper.Try(() => { repo.Backup(path); }, 200, 3);

            return new BackupDatabaseResult
            {
                Path = path,
                Success = true
            };
        }

        public void ResetDatabase(bool products, bool customers)
        {
            // A separate SystemRepository is created and disposed for each reset or vacuum call.
            using (var sysRepo = this.InitializeRepository<SystemRepository>())
            {
                sysRepo.ResetDatabase(products, customers);
            }
        }

        public string GetConnectionString()
        {
            return Connector.ConnectionString;
        }

        public void OptimizeDatabase()
        {
            using (var repo = this.InitializeRepository<SystemRepository>())
            {
                repo.ExecuteVakuum();
            }
        }
    }
}
