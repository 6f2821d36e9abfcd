/*
 * Checks that the SQLite database file exists and can be opened, and logs the engine version on
 * success; the connector is disposed before returning.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System.IO;
namespace Brinevex.Storage.Local.Services
{
    public class ConnectionService : LocalService, IConnectionService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(ConnectionService));

        private const string SELECT_DB_VERSION = "SELECT sqlite_version()";

        public bool Connect()
        {
            // Clearing the path makes DatabaseFile fall back to
            // SQLiteRepositoryInitializer.DefaultDatabaseFile, so the check below uses the default
            // file.
            DatabaseFile = null;

            if (File.Exists(DatabaseFile))
            {
                using (var connector = new Connector(DatabaseFile))
                {
                    var result = connector.Connect(DatabaseFile);

                    if (result)
                    {
                        var version = connector.SelectValue<string>(SELECT_DB_VERSION);

                        logger.Info("Connected. Database engine version " + version);
                    }

                    return result;
                }
            }

            // A missing file returns false without attempting a connection.
            return false;
        }

        internal object GetDatabasePath()
        {
            return DatabaseFile;
        }
    }
}
