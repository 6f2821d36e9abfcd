/*
 * Shows a floor plan of tables for the transfer. On load the chooser is limited to the transfer's
 * target user, or to the session user when none is set. Picking a table stores that table's name
 * as the order number and moves on to the next step.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Transfer
{
    /// <summary>
    /// Interaction logic for SelectOrder.xaml
    /// </summary>
    public partial class SelectOrder : BrinevexPage
    {
        public TransferViewModel ViewModel
        {
            get
            {
                return this.DataContext as TransferViewModel;
            }
        }

        public SelectOrder()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            tableChooser.User = ViewModel.User ?? Session.Get<User>();
        }

        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            string number = null;

            // Any other source leaves the number null, yet the flow still continues with no order
            // number.
            if (e.OriginalSource != null && e.OriginalSource is FloorPlanTableViewModel)
            {
                number = (e.OriginalSource as FloorPlanTableViewModel).Name;
            }

            ViewModel.OrderNumber = number;
            ViewModel.OnContinue(null);
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            // Detaching on unload stops the chooser from calling back into this page after it has
            // left.
            tableChooser.ItemSelected -= OnItemSelected;
        }
    }
}
