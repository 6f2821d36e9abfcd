using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System.IO;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Names the SQL Server database of the settings, its SQL Server login when one is set, and
    /// the Migrations\Pro folder for the migration tool.
    /// </summary>
    public class MigrationService : IMigrationService
    {
        public string GetMigrationArguments()
        {
            var migrationPath = Path.Combine(ApplicationData.Instance.RootDirectory, "Migrations", "Pro");
            var config = Configuration<Config>.Instance;
            var login = string.IsNullOrEmpty(config.Username) ? "" : " -username \"" + config.Username + "\" -password \"" + config.Password + "\"";

            return "-server \"" + config.Server + "\" -database \"" + config.Database +
                "\"" + login + " -dir \"" + migrationPath + "\"";
        }
    }
}
