/*
 * Holds the minimum version string that the module attribute requires.
 */
namespace Brinevex.Pos.ExpirationDate
{
    internal class VersionConstants
    {
        internal const string MIN_VERSION = "1.44";
    }
}
