/*
 * Builds the command-line arguments that name the database file and the migrations directory.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System.IO;
namespace Brinevex.Storage.Local.Services
{
    public class MigrationService : LocalService, IMigrationService
    {
        /// <summary>
        /// Gets database and path to migrations directory
        /// </summary>
        /// <returns></returns>
        public string GetMigrationArguments()
        {
            var migrationPath = Path.Combine(ApplicationData.Instance.RootDirectory, "Migrations", "Lite");

            // Both values are wrapped in quotes so paths containing spaces each stay a single
            // argument.
            return "-database \"" + DatabaseFile +
                "\" -dir \"" + migrationPath + "\"";
        }
    }
}
