using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System.IO;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// Names the SQL Server database of the settings and the Migrations\Pro folder for the
    /// migration tool.
    /// </summary>
    public class MigrationService : IMigrationService
    {
        public string GetMigrationArguments()
        {
            var migrationPath = Path.Combine(ApplicationData.Instance.RootDirectory, "Migrations", "Pro");

            return "-server \"" + Configuration<Config>.Instance.Server + "\" -database \"" + Configuration<Config>.Instance.Database +
                "\" -dir \"" + migrationPath + "\"";
        }
    }
}
