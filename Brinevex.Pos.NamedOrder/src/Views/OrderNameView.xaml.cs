/*
 * A page that asks for an order name, validates it, and reports the outcome through
 * OrderNameChanged; it never renames an order itself. On load it fills the text box from the
 * workflow's "OrderNumber" variable. It keeps the workflow's Order as CurrentOrder only if a name
 * already exists. Continue validates the trimmed text, stores it back in the workflow, and raises
 * the event. Cancel raises the same event with the order's existing number, and the Cancel button
 * is hidden when a name is required.
 */
using Brinevex.Common;
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.NamedOrder.Properties;
using Brinevex.Pos.Presentation.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.NamedOrder.Views
{
    /// <summary>
    /// Interaction logic for OrderNameView.xaml
    /// </summary>
    public partial class OrderNameView : BrinevexPage
    {
        /// <summary>
        /// A name of 101 characters or more is rejected.
        /// </summary>
        private const int MAX_ORDER_NUMBER_LENGTH = 100;

        public event EventHandler<OrderNameEventArgs> OrderNameChanged;

        public OrderNameView()
        {
            InitializeComponent();

            // When a name is required, Cancel is hidden so the page can only be left by entering a
            // valid name.
            this.btnCancel.Visibility = Configuration<Config>.Instance.IsRequired ? Visibility.Collapsed : Visibility.Visible;
        }

        public Order CurrentOrder { get; set; }

        protected override void OnPageLoaded()
        {
            if (!ApplicationData.Instance.IsVirtualKeyboardEnabled)
            {
                // Force is set so the keyboard is hidden even when the physical keyboard is in
                // use.
                EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false) { Force = true });
            }

            this.tbOrderName.Text = WorkflowExecutor.Current.GetVariable<string>("OrderNumber");

            // If order already has name, analyze it here.
            if (!string.IsNullOrEmpty(tbOrderName.Text))
            {
                // With no existing name, CurrentOrder stays as it was, normally null. The
                // validation below then treats the order as new, with no items and no Id of its
                // own.
                this.CurrentOrder = WorkflowExecutor.Current.GetVariable<Order>("Order");
            }
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            // IsValid treats a null result here as "no name entered".
            string orderName = StringHelper.TrimToNull(this.tbOrderName.Text);

            if (IsValid(orderName))
            {
                // The name is stored before the event is raised, so handlers already find it in
                // the workflow.
                WorkflowExecutor.Current.SetVariable("OrderNumber", orderName);

                OrderNameChanged?.Invoke(this, new OrderNameEventArgs(orderName));
            }

        }

        private bool IsValid(string orderName)
        {
            // A null name is rejected if names are required or the current order already has
            // items. Otherwise it passes, because the length check and the duplicate lookup are
            // both skipped for null.
            if (orderName == null)
            {
                if (Configuration<Config>.Instance.IsRequired)
                {
                    // Name is required, notify and exit if there is no name.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("Order.Name.Validation.Required"), NotificationMessageType.Error));

                    return false;
                }
                else if (CurrentOrder?.HasItems ?? false)
                {
                    // Name has been removed from the order, cannot remove name from non-empty named order.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("Order.Name.Validation.Empty"), NotificationMessageType.Error));

                    return false;
                }
            }

            // For a null name the lifted comparison is false, so the check is skipped.
            if (orderName?.Length > MAX_ORDER_NUMBER_LENGTH)
            {
                // Check for allowed length.
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(string.Format(TranslationService.GetTranslation("Order.Name.Validation.Length"), MAX_ORDER_NUMBER_LENGTH), NotificationMessageType.Error));

                return false;
            }

            // At this point, check if there is already an order with the same name (that's not current order).
            var order = orderName == null ? null : Singleton<OrderFacade>.Instance.GetOrder(orderName, Session.Get<User>().Id);

            // The lookup is by name within the current user's orders. A match counts as a
            // duplicate unless it has the same Id as CurrentOrder. For example, with CurrentOrder
            // null, any match is rejected.
            if (order?.Id != null)
            {
                if (CurrentOrder?.Id == null || !order.Id.Equals(CurrentOrder?.Id))
                {
                    // Order has been found for another order, cannot use same name.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("Order.Name.Validation.Duplicate"), NotificationMessageType.Error));

                    return false;
                }
            }

            return true;
        }

        private static WorkflowExecutor WorkflowExecutor => BrinevexContainer.Resolve<WorkflowExecutor>();

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The existing number is passed back, or null if there is no CurrentOrder, so the
            // subscriber's rename leaves the name as it was.
            OrderNameChanged?.Invoke(this, new OrderNameEventArgs(CurrentOrder?.OrderNumber));
        }
    }
}
