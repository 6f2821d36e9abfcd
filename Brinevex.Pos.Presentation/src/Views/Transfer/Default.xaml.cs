/*
 * Carries a user chosen in an earlier workflow step into the transfer view model and lets the
 * cashier pick one of that user's existing orders. On load it reads the current step's "User"
 * variable, rejects the logged-in session user with a warning, and then deletes the variable. The
 * order button opens a dialog of orders, and the selected order's number is written to the view
 * model.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using Brinevex.Workflow;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Transfer
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : BrinevexPage
    {
        TransferViewModel ViewModel
        {
            get
            {
                return this.DataContext as TransferViewModel;
            }
        }
        public Default()
        {
            InitializeComponent();
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            // Nothing happens unless a variable with exactly this name exists, so the view model's
            // user is left untouched otherwise.
            var userVariable = ViewModel.Executor.Current.Variables.FirstOrDefault(x => x.Name == "User");

            if (userVariable != null)
            {
                var v = ViewModel.Executor.Current.GetVariable<User>();

                if (v == null)
                {
                    ViewModel.User = null;
                }
                else if (v.Id.Equals(Session.Get<User>().Id))
                {
                    ViewModel.ShowNotification(TranslationService.GetTranslation("Order.Transfer.User.Current"), NotificationMessageType.Warning);

                    ViewModel.User = null;
                }
                else
                {
                    ViewModel.User = v;
                }

                // Removing the variable means a later load of this page does not apply the same
                // user again.
                ViewModel.Executor.Current.Variables.Remove(userVariable);
            }
        }

        private void OnSelectExistingOrder(object sender, RoutedEventArgs e)
        {
            // Orders are listed for the selected user, or for the session user when none is set.
            var view = new ExistingOrders((ViewModel.User ?? Session.Get<User>()).Id);

            view.OrderSelected += OnExistingOrderSelected;

            Brinevex.Modularity.Infrastructure.BrinevexContainer.Resolve<IDialogService>().ShowDialog(view);
        }

        /// <summary>
        /// The handler unsubscribes itself, so each dialog delivers at most one selection.
        /// </summary>
        private void OnExistingOrderSelected(object sender, OrderTotalEventArgs e)
        {
            (sender as ExistingOrders).OrderSelected -= OnExistingOrderSelected;

            ViewModel.OrderNumber = e.OrderTotal.OrderNumber;
        }
    }
}
