/*
 * Hands the base PrintService the static connection string exposed by the SQLite Connector.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Print.Common.Services;

namespace Brinevex.Storage.Local.Services
{
    public class LocalPrintService : PrintService
    {
        protected override string GetConnectionString()
        {
            return Brinevex.Data.SQLite.Connector.ConnectionString;
        }
    }
}
