/*
 * Blocks closing while orders are still open. For the ClockOut option, only the current user's
 * open order is checked, wrapped into a one-item array. For any other option, all open orders are
 * fetched. If any are found, they are listed in the open tables dialog and the workflow exits,
 * whatever the dialog returns. Otherwise it moves to the next transition.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks.BusinessDay
{
    public class CheckOpenOrders : Task
    {
        public override void Execute()
        {
            // Get open orders to close before closing the day

            IEnumerable<OrderTotal> openOrders = null;

            // ClockOut looks only at the session user's order; any other option looks at every
            // open order.
            if (Context.GetVariable<CloseDayOption>("ClosingDayOption") == CloseDayOption.ClockOut)
            {
                var openOrder = Singleton<OrderFacade>.Instance.GetOpenOrders(Session.Get<User>().Id);

                if (openOrder != null)
                {
                    openOrders = new OrderTotal[] { openOrder };
                }
            }
            else
            {
                openOrders = Singleton<OrderFacade>.Instance.GetOpenOrders();
            }

            // A null list and an empty list both count as no open orders.
            if (openOrders != null && openOrders.Any())
            {
                var openTablesDialog = BrinevexContainer.GetInstance<IOpenTablesDialog>();
                openTablesDialog.Items = openOrders;

                BrinevexContainer.Resolve<IDialogService>()
                    .ShowDialog(openTablesDialog as IModalDialog);

                // Exit follows the dialog regardless of its result, so closing never proceeds
                // while orders are open.
                ChooseTransition(TransitionType.Exit);
            }
            else
            {
                ChooseTransition();
            }
        }
    }
}
