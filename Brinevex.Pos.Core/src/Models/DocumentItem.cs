using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A line of a document. Price is the unit price after tax, before the item's discount.
    /// </summary>
    public class DocumentItem : ITaxableItem, ICloneable
    {
        public object Id { get; set; }

        /// <summary>
        /// Same value as Id.
        /// </summary>
        public object Uid
        {
            get => Id;
            set => Id = value;
        }

        public Product Product { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Quantity in stock when an inventory count was made.
        /// </summary>
        public decimal ExpectedQuantity { get; set; }

        /// <summary>
        /// Quantity in the product's unit of measure, the unit stock is kept in.
        /// </summary>
        public decimal UOMQuantity => Quantity;

        public decimal Price { get; set; }

        public Discount Discount { get; set; } = new Discount();

        public TaxList Taxes { get; set; } = new TaxList();

        public VATRate VATRate { get; set; }

        public Package Package { get; set; }

        public bool IsManufactured { get; set; }

        public decimal PriceBeforeTax => (Price - TaxHandlerResolver.GetInstance().GetTaxAmount(Price, Taxes)).ToValidPrice();

        public decimal PriceWithDiscount => TaxHandlerResolver.GetInstance().GetPriceAfterTaxAndDiscount(this);

        public decimal PriceBeforeTaxWithDiscount => Quantity == decimal.Zero ? PriceBeforeTax : (TotalBeforeTax / Quantity).ToValidPrice();

        public decimal TotalBeforeDiscount => (Price * Quantity).ToValidPrice();

        public decimal Total => (PriceWithDiscount * Quantity).ToValidPrice();

        public decimal TotalBeforeTax => TaxHandlerResolver.GetInstance().GetTotalBeforeTaxAfterDiscount(this);

        /// <summary>
        /// The copy has its own discount and tax list, but shares the product.
        /// </summary>
        public object Clone()
        {
            var clone = (DocumentItem)MemberwiseClone();
            clone.Discount = (Discount)Discount.Clone();
            clone.Taxes = (TaxList)Taxes.Clone();
            return clone;
        }
    }
}
