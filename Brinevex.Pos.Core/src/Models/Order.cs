using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// An open order: its lines in order of entry, with the order's own discount and customer.
    /// </summary>
    public class Order : ObservableCollection<OrderItem>, ITaxable, ICloneable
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

        public string OrderNumber { get; set; }

        public User User { get; set; }

        public Customer Customer { get; set; }

        public CashRegister CashRegister { get; set; }

        public Discount Discount { get; set; } = new Discount();

        /// <summary>
        /// The current round of ordering; lines added now get this number.
        /// </summary>
        public int RoundNumber { get; set; } = 1;

        public bool IsLocked { get; set; }

        /// <summary>
        /// Set when the taxes were removed because the customer is tax exempt.
        /// </summary>
        public bool IsTaxExemptionApplied { get; set; }

        public bool IsCustomerDiscountSet { get; set; }

        public bool HasItems => Count > 0;

        /// <summary>
        /// Lines not saved yet.
        /// </summary>
        public IEnumerable<OrderItem> AddedItems => this.Where(x => x.IsNew);

        public decimal Total => TaxHandlerResolver.GetInstance().GetTotal(this, this);

        public decimal TotalToPay => Total.Round();

        public decimal TotalSelectedForPayment => TaxHandlerResolver.GetInstance().GetTotal(this, this.Where(x => x.IsSelectedForPayment));

        public void NotifyCustomerChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Customer)));
        }

        /// <summary>
        /// Removes the taxes of every line, taking them out of its price. Returns whether any line
        /// had taxes.
        /// </summary>
        public bool RemoveAllTaxes()
        {
            var removed = false;

            foreach (var item in this.Where(x => x.Taxes.Any()))
            {
                item.Price = (item.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(item.Price, item.Taxes)).ToValidPrice();
                item.Taxes = new TaxList();
                item.IsTaxOverride = true;
                removed = true;
            }

            return removed;
        }

        /// <summary>
        /// Copies the order's own values, not its lines; the discount is shared.
        /// </summary>
        public void CopyPropertiesTo(Order target)
        {
            target.Id = Id;
            target.OrderNumber = OrderNumber;
            target.User = User;
            target.Customer = Customer;
            target.CashRegister = CashRegister;
            target.Discount = Discount;
            target.RoundNumber = RoundNumber;
            target.IsLocked = IsLocked;
            target.IsTaxExemptionApplied = IsTaxExemptionApplied;
            target.IsCustomerDiscountSet = IsCustomerDiscountSet;
        }

        /// <summary>
        /// A copy with the lines merged: matching lines of the same kind (sold or voided) become
        /// one line with the summed quantity. With includeDiscountInNames, a discounted line's
        /// product name ends with its discount, e.g. "Tea (-10%)".
        /// </summary>
        public Order GetSummary(bool includeDiscountInNames)
        {
            var summary = new Order();
            CopyPropertiesTo(summary);
            summary.Discount = (Discount)Discount.Clone();

            foreach (var item in this)
            {
                var existing = summary.FirstOrDefault(x => x.IsCanceled == item.IsCanceled && x.IsMatching(item));

                if (existing != null)
                {
                    existing.Quantity += item.Quantity;
                    continue;
                }

                var line = (OrderItem)item.Clone();

                if (includeDiscountInNames && line.Discount.IsSet() && line.Product != null)
                {
                    line.Product = (Product)line.Product.Clone();
                    line.Product.Name = $"{line.Product.Name} (-{line.Discount})";
                }

                summary.Add(line);
            }

            return summary;
        }

        /// <summary>
        /// The copy has its own discount and cloned lines.
        /// </summary>
        public object Clone()
        {
            var clone = new Order();
            CopyPropertiesTo(clone);
            clone.Discount = (Discount)Discount.Clone();

            foreach (var item in this)
            {
                clone.Add((OrderItem)item.Clone());
            }

            return clone;
        }
    }
}
