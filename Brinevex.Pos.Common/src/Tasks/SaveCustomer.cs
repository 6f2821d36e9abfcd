/*
 * Saves the customer held in the workflow context and attaches it to the context's "Order"
 * variable. A failure is logged and reported through a notification instead of being thrown.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System;
using System.Reflection;
using Task = Brinevex.Workflow.Task;

namespace Brinevex.Pos.Common.Tasks
{
    public class SaveCustomer : Task
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Saves the "Customer" variable and puts it on the "Order"; on failure, shows the error
        /// message and reverts.
        /// </summary>
        public override void Execute()
        {
            Customer customer = Context.GetVariable<Customer>("Customer");

            try
            {
                // Cleared first so that a message from an earlier attempt does not linger after
                // this one.
                Context.SetVariable("ErrorMessage", null);

                Singleton<CustomerFacade>.Instance.Save(customer);

                Context.GetVariable<Order>("Order").Customer = customer;

                // This line is reached only when saving did not throw, so a failed save leaves the
                // order's customer unchanged.
                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                // The translated text takes the exception message as its {0} argument.
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(String.Format(TranslationService.GetTranslation("Customer.New.Add.Error"), ex.Message), NotificationMessageType.Error));

                ChooseTransition(TransitionType.Revert);
            }
        }
    }
}
