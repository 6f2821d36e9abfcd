using System;
using System.ComponentModel;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A line of an open order. Price is the unit price after tax, before the item's discount. A
    /// voided line has a negative quantity; a line without Id is not saved yet.
    /// </summary>
    public class OrderItem : ITaxableItem, ICloneable, INotifyPropertyChanged
    {
        private decimal _quantity;
        private decimal _price;
        private Discount _discount = new Discount();
        private TaxList _taxes = new TaxList();
        private string _comment;
        private bool _isSelectedForPayment = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Id { get; set; }

        public string OrderNumber { get; set; }

        public object UserId { get; set; }

        /// <summary>
        /// The round of ordering in which the line was added.
        /// </summary>
        public int RoundNumber { get; set; }

        public Product Product { get; set; }

        public decimal Quantity
        {
            get => _quantity;
            set => Set(ref _quantity, value);
        }

        public decimal Price
        {
            get => _price;
            set => Set(ref _price, value);
        }

        public Discount Discount
        {
            get => _discount;
            set => Set(ref _discount, value);
        }

        public DiscountAppliedType DiscountAppliedType { get; set; }

        public TaxList Taxes
        {
            get => _taxes;
            set => Set(ref _taxes, value);
        }

        /// <summary>
        /// Set when the taxes of the line differ from the product's taxes.
        /// </summary>
        public bool IsTaxOverride { get; set; }

        public string Comment
        {
            get => _comment;
            set => Set(ref _comment, value);
        }

        /// <summary>
        /// Promotion bundle the line belongs to.
        /// </summary>
        public string Bundle { get; set; }

        public bool IsBundled => !string.IsNullOrEmpty(Bundle);

        public bool IsFeatured { get; set; }

        public bool IsLocked { get; set; }

        public bool HasChanges { get; set; }

        public DateTime DateCreated { get; set; } = DateTime.Now;

        public string VoidReason { get; set; }

        public User VoidedBy { get; set; }

        public DateTime? DateVoided { get; set; }

        public bool IsSelectedForPayment
        {
            get => _isSelectedForPayment;
            set => Set(ref _isSelectedForPayment, value);
        }

        public bool IsCanceled => Quantity < decimal.Zero;

        public bool IsNew => Id == null;

        public bool IsConfirmed => Id != null;

        /// <summary>
        /// A locked or voided line gets no automatic discount.
        /// </summary>
        public bool IsDiscountAllowed => !IsLocked && !IsCanceled;

        public decimal Total => (TaxHandlerResolver.GetInstance().GetPriceAfterTaxAndDiscount(this) * Quantity).ToValidPrice();

        public decimal TotalBeforeTax => TaxHandlerResolver.GetInstance().GetTotalBeforeTaxAfterDiscount(this);

        /// <summary>
        /// Price as shown: with tax when sales prices include tax, otherwise before tax.
        /// </summary>
        public decimal PriceDisplay => ApplicationData.Instance.UseTaxInclusiveSalesPrice ? Price : (Price - TaxHandlerResolver.GetInstance().GetTaxAmount(Price, Taxes)).ToValidPrice();

        public decimal TotalDisplay => ApplicationData.Instance.UseTaxInclusiveSalesPrice ? Total : TotalBeforeTax;

        /// <summary>
        /// Whether the other line is for the same product at the same price, discount, taxes,
        /// bundle and comment, whatever its quantity.
        /// </summary>
        public bool IsMatching(OrderItem other)
        {
            return other != null &&
                Equals(Product?.Id, other.Product?.Id) &&
                Price == other.Price &&
                Equals(Discount, other.Discount) &&
                Equals(Taxes, other.Taxes) &&
                Bundle == other.Bundle &&
                Comment == other.Comment;
        }

        /// <summary>
        /// The copy has its own discount and tax list, but shares the product.
        /// </summary>
        public object Clone()
        {
            var clone = (OrderItem)MemberwiseClone();
            clone.PropertyChanged = null;
            clone._discount = (Discount)Discount.Clone();
            clone._taxes = (TaxList)Taxes.Clone();
            return clone;
        }

        private void Set<T>(ref T field, T value)
        {
            field = value;

            // An empty name tells bindings that all properties, totals included, have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
