using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the order discount on the payment screen: the value is edited on a copy and
    /// written to the order on saving.
    /// </summary>
    public class DiscountViewModel : WorkflowViewModel
    {
        private Order _order;
        private Discount discount = new Discount();

        public DiscountViewModel()
        {
            Cancel = new RelayCommand(x => OnAbort());
        }

        public RelayCommand Cancel { get; }

        public Order Order
        {
            get => _order;
            set
            {
                _order = value;
                discount = (Discount)(value?.Discount ?? new Discount()).Clone();
                discount.DiscountApplyRule = ApplicationData.Instance.DiscountApplyRule;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// A percentage, or an amount when IsFixedDiscount is set; it cannot be negative.
        /// </summary>
        public decimal Value
        {
            get => discount.Value;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Value));
                }

                discount.Value = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public bool IsFixedDiscount
        {
            get => discount.IsFixedDiscount;
            set
            {
                discount.DiscountType = value ? DiscountType.Fixed : DiscountType.Percent;
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// The order's total with the edited discount.
        /// </summary>
        public decimal Total
        {
            get
            {
                if (Order == null)
                {
                    return 0;
                }

                var copy = (Order)Order.Clone();
                copy.Discount = discount;

                return copy.Total;
            }
        }

        /// <summary>
        /// A percentage up to 100 and an amount up to the order's total before the discount.
        /// </summary>
        public bool IsTotalValid => IsFixedDiscount ? Total >= 0 : Value <= 100;

        public void Save()
        {
            Order.Discount = discount;
            OnContinue();
        }
    }
}
