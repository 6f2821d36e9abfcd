using System;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Models
{
    public class PriceList : ICloneable
    {
        public object Id { get; set; }

        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether promotions and campaigns are allowed for the price list.
        /// </summary>
        /// <value>
        ///   <c>true</c> if promotions are allowed; otherwise, <c>false</c>.
        /// </value>
        public bool ArePromotionsAllowed { get; set; } = true;

        public List<PriceListItem> Items { get; set; }

        /// <summary>
        /// Shallow copy; Product and Id references are shared with the original, only the decimal
        /// values are independent.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies Id, Name and ArePromotionsAllowed; Items alone is rebuilt so
            // edits to the copy's list leave the source untouched.
            var clone = this.MemberwiseClone() as PriceList;

            clone.Items = new List<PriceListItem>();

            // Throws NullReferenceException when Items is null, so Items must be set before
            // cloning.
            foreach (var item in this.Items)
            {
                // Each item is copied too, but the Product inside an item is still shared by
                // source and copy.
                clone.Items.Add(item.Clone() as PriceListItem);
            }

            return clone;
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
