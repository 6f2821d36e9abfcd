using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Globalization;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Discount value and type for the selected item, or for the order when no item is selected.
    /// A zero value removes the discount.
    /// </summary>
    [MapType(typeof(IDiscountDialog))]
    public partial class DiscountDialog : ModalDialog, IDiscountDialog
    {
        public event EventHandler<DiscountEventArgs> DiscountApplied;

        public DiscountDialog()
        {
            InitializeComponent();
        }

        public override bool AllowBackdrop => true;

        public OrderItem SelectedItem { get; set; }

        public Order Order { get; set; }

        /// <summary>
        /// Shows the discount in force. The discount plug-ins may forbid fixed amounts and order
        /// discounts; a locked or cancelled item takes none.
        /// </summary>
        protected override void OnShown()
        {
            var discount = SelectedItem?.Discount ?? Order.Discount;

            target.Text = SelectedItem?.Product?.Name ?? TranslationService.GetTranslation("Order.Discount.Order");
            amount.Text = discount.Value.ToString("0.##", CultureInfo.CurrentCulture);
            fixedAmount.IsEnabled = DiscountPluginResolver.IsFixedDiscountAllowed;
            fixedAmount.IsChecked = discount.IsFixedDiscount && fixedAmount.IsEnabled;
            percent.IsChecked = fixedAmount.IsChecked != true;
            ok.IsEnabled = SelectedItem != null ? SelectedItem.IsDiscountAllowed : DiscountPluginResolver.IsCartDiscountAllowed;

            base.OnShown();
        }

        /// <summary>
        /// Takes a value from 0 (100 at most for a percentage) that the discount validators accept.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            if (!decimal.TryParse(amount.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value) || value < 0 || percent.IsChecked == true && value > 100)
            {
                error.Text = TranslationService.GetTranslation("Order.Discount.Invalid");
                return;
            }

            var discount = new Discount(value, fixedAmount.IsChecked == true ? DiscountType.Fixed : DiscountType.Percent, ApplicationData.Instance.DiscountApplyRule);
            var args = new DiscountEventArgs { Order = Order, Item = SelectedItem };

            if (SelectedItem == null)
            {
                args.OrderDiscount = discount;
            }
            else
            {
                args.ItemDiscount = discount;
            }

            if (!DiscountValidationExecutor.IsValid(args))
            {
                return;
            }

            if (SelectedItem == null)
            {
                Order.Discount = discount;
            }
            else
            {
                SelectedItem.Discount = discount;
                SelectedItem.DiscountAppliedType = discount.IsSet() ? DiscountAppliedType.Manual : DiscountAppliedType.None;
                SelectedItem.HasChanges = true;
            }

            DiscountApplied?.Invoke(this, args);
            DialogResult = true;
        }
    }
}
