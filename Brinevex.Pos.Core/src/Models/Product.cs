using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A product. Price includes the taxes when IsTaxInclusivePrice is set, otherwise they are
    /// added on sale.
    /// </summary>
    public class Product : PosItem
    {
        public override bool IsGroup => false;

        public string Code { get; set; }

        public int PLU { get; set; }

        public string Description { get; set; }

        public decimal Price { get; set; }

        public decimal Cost { get; set; }

        public decimal LastPurchasePrice { get; set; }

        /// <summary>
        /// Percentage added to the cost to get the sale price.
        /// </summary>
        public decimal Markup { get; set; }

        public bool IsTaxInclusivePrice { get; set; }

        public bool IsPriceChangeAllowed { get; set; }

        public bool IsService { get; set; }

        public bool IsUsingDefaultQuantity { get; set; }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// The product is made from other products when it is sold.
        /// </summary>
        public bool IsManufactureRequired { get; set; }

        public int? AgeRestriction { get; set; }

        public MeasurementUnit MeasurementUnit { get; set; }

        public Package Package { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        public TaxList Taxes { get; set; } = new TaxList();

        public List<Barcode> Barcodes { get; set; } = new List<Barcode>();

        public List<string> Comments { get; set; } = new List<string>();

        public bool HasComments => Comments != null && Comments.Any();

        /// <summary>
        /// Case-insensitive search: name and code match on a part, a barcode only as a whole.
        /// </summary>
        public bool IsMatch(string searchText, ProductSearchType searchType)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            bool nameMatch = Name?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            bool codeMatch = Code?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
            bool barcodeMatch = Barcodes.Any(x => string.Equals(x.Value, searchText, StringComparison.OrdinalIgnoreCase));

            switch (searchType)
            {
                case ProductSearchType.Name:
                    return nameMatch;
                case ProductSearchType.Code:
                    return codeMatch;
                case ProductSearchType.Barcode:
                    return barcodeMatch;
                default:
                    return nameMatch || codeMatch || barcodeMatch;
            }
        }
    }
}
