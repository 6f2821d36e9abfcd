/*
 * Assigns the customer from the "Customer" variable to the document in the "Document" variable.
 * The facade change runs first. Only if it succeeds is the in-memory document updated and an info
 * notification published. Any exception is logged and its message is shown as a danger
 * notification. With no customer nothing changes. Success, failure and skip all leave through the
 * same ChooseTransition() call.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using Brinevex.Pos.Facade;
using System;

namespace Brinevex.Pos.Common.Tasks.Invoices
{
    public class ChangeCustomer : Task
    {
        private ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            var customer = Context.GetVariable<Customer>("Customer");

            if (customer != null)
            {
                var document = Context.GetVariable<Document>("Document");

                try
                {
                    DocumentFacade.Instance.ChangeCustomer(document, customer);
                    // This is set after the facade call, so a failed change leaves the local
                    // document as it was.
                    document.Customer = customer;
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(TranslationService.GetTranslation("Invoices.Documents.Customer.Change.Success"), Core.NotificationMessageType.Info));
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(ex.Message, Core.NotificationMessageType.Danger));
                }
            }

            ChooseTransition();
        }
    }
}
