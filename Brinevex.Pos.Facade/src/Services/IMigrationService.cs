/*
 * Declares one call that returns migration arguments as a single string.
 */
namespace Brinevex.Pos.Facade.Services
{
    public interface IMigrationService
    {
        string GetMigrationArguments();
    }
}
