/*
 * Holds the minimum version string used by PriceListDataModule's MinVersion attribute.
 */
namespace Brinevex.Pos.PriceLists
{
    internal class VersionConstants
    {
        internal const string MIN_VERSION = "1.42.0.0";
    }
}
