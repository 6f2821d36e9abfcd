/*
 * Button handlers forward to the PaymentViewModel in DataContext, passing the payment type bound
 * to the clicked button or the customer picked in customersBox. Refresh runs on first load and
 * again on every Activate.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Payment
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : BrinevexPage
    {
        private PaymentViewModel ViewModel => DataContext as PaymentViewModel;

        public Default()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            ViewModel.Refresh();
        }

        /// <summary>
        /// The payment step runs again after validation or a customer change: the order may differ.
        /// </summary>
        public override void Activate()
        {
            ViewModel.Refresh();
        }

        private void OnPaymentType(object sender, RoutedEventArgs e)
        {
            // Each payment-type button carries its PaymentType as DataContext, so this one handler
            // serves all of them; a button bound to anything else makes the cast throw.
            ViewModel.AddPayment((PaymentType)((FrameworkElement)sender).DataContext);
        }

        private void OnClearPayments(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearPayments();
        }

        private void OnSelectCustomer(object sender, RoutedEventArgs e)
        {
            // A selection that is not a Customer, or no selection at all, passes null.
            ViewModel.SelectCustomer(customersBox.SelectedItem as Customer);
        }

        private void OnNewCustomer(object sender, RoutedEventArgs e)
        {
            ViewModel.OnContinue("NewCustomer");
        }

        private void OnPay(object sender, RoutedEventArgs e)
        {
            ViewModel.Pay();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ViewModel.OnAbort();
        }
    }
}
