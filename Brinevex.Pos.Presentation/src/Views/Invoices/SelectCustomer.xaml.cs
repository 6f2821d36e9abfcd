/*
 * Lists the enabled customers from the customer facade; a selection stores the chosen customer as
 * the workflow variable "Customer" and takes the current task's "Customer" transition.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Invoices
{
    /// <summary>
    /// The customer that the sales history's change of customer puts on the selected document.
    /// </summary>
    public partial class SelectCustomer : BrinevexPage
    {
        public SelectCustomer()
        {
            InitializeComponent();

            customersList.ItemsSource = CustomerFacade.Instance.GetEnabledCustomers(false, true);
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            // With no customer selected the click does nothing, and the workflow stays where it
            // is.
            if (customersList.SelectedItem is Customer customer)
            {
                var executor = BrinevexContainer.Resolve<WorkflowExecutor>();

                executor.Current.SetVariable("Customer", customer);
                executor.CurrentTask.ChooseTransition("Customer");
            }
        }
    }
}
