/*
 * Prints the slip for the workflow's Document and then moves the workflow on. The print runs
 * inside a try block, so any failure, including a missing Document, is logged and shown to the
 * user as an error notification instead of stopping the workflow.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;

namespace Brinevex.Pos.Print.Tasks.Invoices
{
    public class PrintCashReceipt : Brinevex.Workflow.Task
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            var document = Context.GetVariable<Core.Models.Document>("Document");

            try
            {
                // A sale (stock going out) gets a cash receipt; a refund (stock coming back) its
                // refund slip.
                if (document.DocumentType.StockDirection == Core.StockDirection.Out)
                {
                    BrinevexContainer.Resolve<IPrintService>().PrintCashReceipt(document);
                }
                else
                {
                    BrinevexContainer.Resolve<IPrintService>().PrintRefund(document);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, Core.NotificationMessageType.Error));
            }

            // This runs after both success and failure, so a print error never leaves the workflow
            // stuck in this task.
            ChooseTransition();
        }
    }
}
