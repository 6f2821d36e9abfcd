/*
 * Event data for a single price list, with an edit mode and a cancel flag that handlers can set.
 * The price list itself is fixed at construction.
 */
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.PriceLists
{
    public class PriceListChangedEventArgs : EventArgs
    {
        public PriceListChangedEventArgs(Models.PriceList priceList)
        {
            this.PriceList = priceList;
        }

        public EditMode EditMode { get; set; }

        public Models.PriceList PriceList { get; }

        public bool IsCanceled { get; set; }
    }
}
