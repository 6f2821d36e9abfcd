using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Opens the SQL Server database named in the database settings (server, database, login and
    /// register); without those settings there is nothing to connect to.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ConnectionService>();

        public bool Connect()
        {
            var config = Configuration<Config>.Instance;

            if (!config.IsConnectionSet)
            {
                return false;
            }

            try
            {
                using (var connector = new Connector())
                {
                    connector.Connect(config.Server, config.Database, config.Username, config.Password);
                    logger.Info("Connected. Database engine version " + connector.SelectValue<string>("SELECT @@VERSION"));
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }
    }
}
