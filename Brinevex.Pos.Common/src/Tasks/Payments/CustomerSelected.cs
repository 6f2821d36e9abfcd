/*
 * Re-applies tax and discount state after the order's customer changes. A tax-exempt customer gets
 * all taxes removed. A non-exempt customer gets prices reset if an exemption or a per-item tax
 * override was active. With no customer, both flags are cleared and prices are reset. The task
 * then notifies order listeners, publishes CustomerSelectedEvent, and takes the CUSTOMER_SELECTED
 * transition if "Customer.Required" was set, otherwise the default transition.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class CustomerSelected : BrinevexWorkflowTask
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only when an earlier step flagged the customer as required.
        /// </summary>
        private const string CUSTOMER_REQUIRED_AND_SELECTED_TRANSITION_NAME = "CUSTOMER_SELECTED";

        public override bool AcceptsBack { get { return false; } }

        public override void Execute()
        {
            if (Order.Customer != null)
            {
                if(Order.Customer.IsTaxExempt)
                {
                    // Removes all taxes.
                    if(Order.RemoveAllTaxes())
                    {
                        // The notice appears only when RemoveAllTaxes reports that it changed
                        // something.
                        ShowNotification(TranslationService.GetTranslation("Customer.Selection.Taxes.Removed"));
                    }
                }else
                {
                    // Prices are reset only if taxes had been altered, so switching between two
                    // non-exempt customers leaves prices alone.
                    if(Order.IsTaxExemptionApplied || Order.Any(x=> x.IsTaxOverride))
                    {
                        // Restore taxes.
                        Singleton<OrderFacade>.Instance.ResetPrices(Order);
                        ShowNotification(TranslationService.GetTranslation("Customer.Selection.Taxes.Restored"));
                    }
                }

                // Stored after the branches so that the next customer change compares against this
                // customer's exemption state.
                Order.IsTaxExemptionApplied = Order.Customer.IsTaxExempt;

                // The flag records whether the facade found and applied a customer discount.
                Order.IsCustomerDiscountSet = Singleton<OrderFacade>.Instance.CheckIfExistsAndApplyCustomerDiscounts(Order, null);
            }
            else
            {
                Order.IsCustomerDiscountSet = false;
                Order.IsTaxExemptionApplied = false;
                Singleton<OrderFacade>.Instance.ResetPrices(Order);
            }

            Order.NotifyCustomerChanged();

            EventAggregator.Instance.GetEvent<CustomerSelectedEvent>().Publish(new CustomerSelectedPayload(Order));

            if (Context.GetVariable<bool>("Customer.Required"))
            {
                logger.Debug("Customer was required and is selected.");

                // Cleared before transitioning, so later customer selections take the default
                // transition instead.
                Context.SetVariable("Customer.Required", false);

                ChooseTransition(CUSTOMER_REQUIRED_AND_SELECTED_TRANSITION_NAME);
                return;
            }

            ChooseTransition();
        }

        private void ShowNotification(string message)
        {
            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationMessageType.Info));
        }
    }
}
