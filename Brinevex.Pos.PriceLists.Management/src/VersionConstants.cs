/*
 * Minimum version string used by this assembly's MinVersion attributes.
 */
namespace Brinevex.Pos.PriceLists
{
    internal class VersionConstants
    {
        internal const string MIN_VERSION = "1.42.0.0";
    }
}
