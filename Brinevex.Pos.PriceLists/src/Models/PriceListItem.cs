/*
 * Price list entry pairing a Product with its Price and Markup; Clone copies fields shallowly, so
 * copies share the same Product and Id objects.
 */
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.PriceLists.Models
{
    public class PriceListItem : ICloneable
    {
        public object Id { get; set; }

        public Product Product { get; set; }

        public decimal Price { get; set; }

        public decimal Markup { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            // Falls back to the type name when Product or its Name is null.
            return Product?.Name ?? base.ToString();
        }
    }

}
