/*
 * Holds the minimum version string passed to the module's MinVersion attribute.
 */
namespace Brinevex.Pos.ExpirationDate
{
    internal class VersionConstants
    {
        internal const string MIN_VERSION = "1.44";
    }
}
