/*
 * Builds its own VoidViewModel instead of receiving one, reading the order items to void from the
 * current workflow; Cancel aborts through that view model.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for VoidReason.xaml: the reason is given to the workflow's "Items".
    /// </summary>
    public partial class VoidReason : BrinevexPage
    {
        public VoidReason()
        {
            InitializeComponent();

            // This runs in the constructor, so a workflow must already be current when the page is
            // created.
            DataContext = new VoidViewModel(BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<List<OrderItem>>("Items"));
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ((VoidViewModel)DataContext).OnAbort();
        }
    }
}
