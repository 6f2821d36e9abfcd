/*
 * Holds the minimum version string used by the module's MinVersion attribute.
 */
namespace Brinevex.Pos.PriceLists
{
    class VersionConstants
    {
        internal const string MIN_VERSION = "1.42.0.0";
    }
}
