/*
 * Event data carrying the extended price list items whose prices changed. IsCanceled starts as
 * false unless it is given to the constructor, and it stays settable afterwards, so a handler can
 * set it.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Management
{
    public class PricesChangedEventArgs : EventArgs
    {
        public PricesChangedEventArgs(IEnumerable<Models.PriceListItemExtended> items)
        {
            this.Items = items;
        }

        /// <summary>
        /// Chains to the single-argument constructor so Items is set the same way, then stores the
        /// cancel flag.
        /// </summary>
        public PricesChangedEventArgs(IEnumerable<Models.PriceListItemExtended> items, bool isCanceled) : this(items)
        {
            this.IsCanceled = isCanceled;
        }

        public IEnumerable<Models.PriceListItemExtended> Items { get; }

        public bool IsCanceled { get; set; }
    }
}
