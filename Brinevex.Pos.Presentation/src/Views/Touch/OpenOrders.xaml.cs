/*
 * Touch page that lists the session user's open orders with their totals. Picking an order records
 * its number in the workflow and reloads.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for OpenOrders.xaml
    /// </summary>
    public partial class OpenOrders : BrinevexPage
    {
        private const string RELOAD_TRANSITION_NAME = "RELOAD";
        public OpenOrders()
        {
            InitializeComponent();

            // The list is filled once, at construction, so it shows the orders as they were when
            // the page was created.
            ordersControl.ItemsSource = OrderFacade.Instance.GetOrdersTotals(Session.Get<User>().Id);
        }

        /// <summary>
        /// The chosen order becomes the workflow's "OrderNumber", which the reload opens.
        /// </summary>
        private void OnOrderSelected(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be an OrderTotal, otherwise the cast throws.
            BrinevexContainer.Resolve<Brinevex.Pos.Common.WorkflowExecutor>().Current.SetVariable("OrderNumber", ((OrderTotal)((FrameworkElement)sender).DataContext).OrderNumber);

            OnClose(sender, e);
        }

        public override void OnClose(object sender, RoutedEventArgs e)
        {
            // Closing always picks the RELOAD transition, whether or not an order was chosen
            // first.
            BrinevexContainer.Resolve<Brinevex.Pos.Common.WorkflowExecutor>().CurrentTask.ChooseTransition(RELOAD_TRANSITION_NAME);
        }
    }
}
