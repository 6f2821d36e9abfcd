/*
 * Transfers all orders from the session user to the user in the "User" context variable. A missing
 * target user throws before any transfer instead of choosing a transition. Any exception from the
 * facade is caught without logging, shown as a danger notification and routed to Alternate.
 */
using Brinevex.Common.Text;
using Brinevex.Workflow;
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;

namespace Brinevex.Pos.Common.Tasks.Transfer
{
    public class TransferOrdersTask : Task
    {
        public override void Execute()
        {
            var user = Context.GetVariable<User>("User");

            if (user == null)
            {
                throw new ArgumentNullException("User", "User cannot be null");
            }

            try
            {
                // The session user is the source and the context user is the target.
                OrderFacade.Instance.TransferAllOrders(Session.Get<User>(), user);

                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(TranslationService.GetTranslation("Order.Transfer.All.Success"), Core.NotificationMessageType.Info));

                ChooseTransition();
            }
            catch
            {
                // The exception detail is discarded. Only the translated error text reaches the
                // user.
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Brinevex.Pos.Core.Models.Notification(TranslationService.GetTranslation("Order.Transfer.All.Error"), Core.NotificationMessageType.Danger));

                ChooseTransition(TransitionType.Alternate);
            }
        }
    }
}
