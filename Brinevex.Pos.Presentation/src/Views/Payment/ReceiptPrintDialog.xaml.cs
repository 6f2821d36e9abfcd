/*
 * Shows the post-payment receipt page. The constructor fills a panel with the receipt action
 * plugins registered for this dialog and previews the workflow's current order totals. Workflow
 * transitions "Done" and "Receipt" move the flow on. A check box stores, and saves immediately,
 * whether this dialog should appear again. All the service and workflow lookups are skipped in the
 * designer.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brinevex.Pos.Common;
using System.ComponentModel;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit;

namespace Brinevex.Pos.Presentation.Views.Payment
{
    /// <summary>
    /// Interaction logic for ReceiptPrintDialog.xaml
    /// </summary>
    public partial class ReceiptPrintDialog : BrinevexPage
    {
        public ReceiptPrintDialog()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Plugins are sorted by ascending DisplayIndex, so the lowest index comes first
                // and is the one focused on load.
                var actions = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IReceiptDialogActionPlugin>("ReceiptPrintDialog").OrderBy(x => x.DisplayIndex).ToList();
                printActionsPluginPresenter.ItemsSource = actions;

                // Only users authorized for "Settings" can change whether this dialog is shown.
                checkBoxHide.IsEnabled = UserFacade.Instance.IsAuthorized("Settings");

                // The order is read from the current workflow step's "Order" variable and wrapped
                // for the totals display.
                var order = GetWorkflowExecutor().Current.GetVariable<Order>("Order");
                orderTotals.DataContext = new OrderTotalPreview(order);
            }
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            if (printActionsPluginPresenter.HasItems)
            {
                // The first button in visual-tree order receives focus. It can be missing if the
                // item containers do not exist yet, hence the null-conditional call.
                var button = VisualHelper.FindVisualChildren<Button>(printActionsPluginPresenter).FirstOrDefault();

                button?.Focus();
            }
        }

        private static void ChooseTransition(string transitionName)
        {
            GetWorkflowExecutor().CurrentTask.ChooseTransition(transitionName);
        }

        private static WorkflowExecutor GetWorkflowExecutor()
        {
            return BrinevexContainer.Resolve<Common.WorkflowExecutor>();
        }

        private void OnDone(object sender, RoutedEventArgs e)
        {
            ChooseTransition("Done");
        }

        private void OnReceipt(object sender, RoutedEventArgs e)
        {
            ChooseTransition("Receipt");
        }

        private void OnInitializeAction(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            // Each button's DataContext is the plugin item supplied through ItemsSource.
            var plugin = button.DataContext as IPluggable;

            plugin.Initialize();
        }

        /// <summary>
        /// Checking the box means "hide", so the stored show flag is set to the opposite, false.
        /// </summary>
        private void OnShowDialogChecked(object sender, RoutedEventArgs e)
        {
            ChangeShowDialogOption(false);
        }

        private void OnShowDialogUnchecked(object sender, RoutedEventArgs e)
        {
            ChangeShowDialogOption(true);
        }

        private void ChangeShowDialogOption(bool isEnabled)
        {
            ApplicationData.Instance.ShowPrintReceiptDialog = isEnabled;
            // The setting is persisted right away rather than when the page closes.
            ApplicationData.Instance.Save();
        }

        public class OrderTotalPreview
        {
            public OrderTotalPreview(Order order)
            {
                Order = new OrderViewModel(order);
            }

            public OrderViewModel Order { get; private set; }
        }
    }
}
