/*
 * Code-behind that routes the Save and Refresh commands and the customer search box to the view
 * model held in the viewModel field. Command availability comes from view-model flags: Save needs
 * a selected customer, Refresh needs CanLoadDocuments.
 */
using Brinevex.Pos.Common;
using System.Windows;
using Brinevex.Pos.ViewModels;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Invoices
{
    /// <summary>
    /// Interaction logic for ManageCreditPayments.xaml
    /// </summary>
    public partial class ManageCreditPayments : BrinevexPage
    {
        public ManageCreditPayments()
        {
            InitializeComponent();

            // Save only runs when CanSave reports a selected customer.
            this.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Save,
                new ExecutedRoutedEventHandler(OnSave),
                new CanExecuteRoutedEventHandler(CanSave)));


            this.CommandBindings.Add(new CommandBinding(
               NavigationCommands.Refresh,
               new ExecutedRoutedEventHandler(OnRefresh),
               new CanExecuteRoutedEventHandler(CanRefresh)));
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.OnLoadDocuments();
        }

        private void CanRefresh(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.CanLoadDocuments;
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.IsCustomerSelected;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Save();
        }

        private void OnCustomerSearch(object sender, Brinevex.Wpf.Toolkit.Controls.SearchTextChangedEventArgs e)
        {
            // Each search text change replaces the view model's customer search text.
            viewModel.SearchCustomersText = e.Value;
        }
    }
}
