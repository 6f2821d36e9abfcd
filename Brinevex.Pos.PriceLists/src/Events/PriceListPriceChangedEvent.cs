using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.PriceLists.Models;

namespace Brinevex.Pos.PriceLists
{
    /// <summary>
    /// Published when prices of a price list change: one item's, or with no item the whole list's.
    /// </summary>
    public class PriceListPriceChangedEvent : CompositeEvent<PriceListPriceChangedEventArgs>
    {
    }

    public class PriceListPriceChangedEventArgs
    {
        public PriceListPriceChangedEventArgs(object priceListId, PriceListItem item = null)
        {
            PriceListId = priceListId;
            Item = item;
        }

        public object PriceListId { get; }

        public PriceListItem Item { get; }
    }
}
