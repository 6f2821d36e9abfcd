/*
 * Transfers the order in the "Source" variable into the order in "Target" through the order
 * facade. On success it publishes an info notification and calls ChooseTransition(). Any exception
 * in the try block, including one from reading the variables, is logged, reported in a dialog and
 * leads to Alternate.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Workflow;
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;

namespace Brinevex.Pos.Common.Tasks.Transfer
{
    public class TransferOrder : Task
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            try
            {
                var source = Context.GetVariable<Order>("Source");
                var target = Context.GetVariable<Order>("Target");

                OrderFacade.Instance.Transfer(source, target);

                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(TranslationService.GetTranslation("Order.Transfer.Completed"), Core.NotificationMessageType.Info));

                // This call sits inside the try block, so an exception it raises is handled by the
                // catch below.
                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                BrinevexContainer.Resolve<IDialogService>().ShowDialog(TranslationService.GetTranslation("Order.Transfer.Failed.Info"), TranslationService.GetTranslation("Order.Transfer.Failed"));

                ChooseTransition(TransitionType.Alternate);
            }
        }
    }
}
