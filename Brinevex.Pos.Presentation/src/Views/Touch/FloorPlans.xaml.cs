/*
 * Touch floor-plan page where picking a table or logging out advances the workflow held in the
 * page's DataContext. On load, the table chooser gets the session's user, and a selected table's
 * name is stored as the workflow's "OrderNumber" variable before continuing.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for FloorPlans.xaml
    /// </summary>
    public partial class FloorPlans : BrinevexPage
    {
        public FloorPlans()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            this.tableChooser.User = Core.Session.Get<Core.Models.User>();
        }

        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            // If the source is not a table view model, the page still continues below but sets no
            // order number.
            if (e.OriginalSource != null && e.OriginalSource is FloorPlanTableViewModel)
            {
                var name = (e.OriginalSource as FloorPlanTableViewModel).Name;

                (this.DataContext as WorkflowViewModel).Executor.Current.SetVariable("OrderNumber", name);
            }

            (this.DataContext as WorkflowViewModel).OnContinue();
        }

        private void OnLogout(object sender, RoutedEventArgs e)
        {
            (this.DataContext as WorkflowViewModel).OnContinue("Logout");
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            // Detaches the selection handler so an unloaded page stops driving the workflow.
            this.tableChooser.ItemSelected -= OnItemSelected;
        }
    }
}
