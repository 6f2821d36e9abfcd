/*
 * Shows the products that failed to load, taken from the LoadProductsResult variable of the
 * current workflow, and lets the user copy them or choose the current task's next transition. The
 * handlers resolve the WorkflowExecutor from the container on each call.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Bootstrap
{
    /// <summary>
    /// Interaction logic for LoadProductsErrorView.xaml
    /// </summary>
    public partial class LoadProductsErrorView
    {
        #region Constructors

        public LoadProductsErrorView()
        {
            this.InitializeComponent();

            var result = BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<LoadProductsResult>("LoadProductsResult");

            // The list is filled only when a result exists and reports failure; otherwise it stays
            // empty.
            if (result != null && !result.Success)
            {
                failedItemsList.ItemsSource = result.FailedItems;
            }
        }

        #endregion

        #region Events Handling

        void OnCopyToClipboard(object sender, RoutedEventArgs e)
        {
            var result = BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<LoadProductsResult>("LoadProductsResult");

            // Each failed item becomes one line, e.g. a product named Soap with message "No price"
            // gives "Soap (No price)".
            Clipboard.SetText(string.Join(Environment.NewLine, result.FailedItems.Select(x => $"{x.Product.Name} ({x.Message})")));
        }

        // Next starts the program without the failed products; Cancel ends the start.
        void OnContinue(object sender, RoutedEventArgs e)
        {
            // No transition name is passed here, unlike OnCancel.
            BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition();
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask.ChooseTransition("Cancel");
        }

        #endregion
    }
}
