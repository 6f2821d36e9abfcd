/*
 * Selects whether the wizard's percentage change raises or lowers prices.
 */
namespace Brinevex.Pos.PriceLists.Management
{
    public enum PriceListPriceChangeType
    {
        Increase,
        Decrease
    }
}
