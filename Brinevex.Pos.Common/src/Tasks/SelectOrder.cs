/*
 * With automatic order numbers, a signed-in user with exactly one open order gets that order
 * chosen without asking. A user with none continues without a number, and a user with several sees
 * the view. Without automatic order numbers the view is always shown.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class SelectOrder : BrinevexViewTask
    {
        public override void Execute()
        {
            // Cleared so that a number from a previous pass is not reused when no order is chosen.
            Context.SetVariable("OrderNumber", null);

            if (ApplicationData.Instance.AutoOrderNumber)
            {
                var orders = Singleton<OrderFacade>.Instance.GetOrdersTotals(Session.Get<User>().Id).ToList();

                var numOrders = orders.Count;

                if (numOrders > 1)
                {
                    base.Execute();
                }
                else if (numOrders == 1)
                {
                    Context.SetVariable("OrderNumber", orders.First().OrderNumber);

                    ChooseTransition();
                }
                else
                {
                    ChooseTransition();   
                }
            }
            else
            {
                base.Execute();
            }
        }
    }
}
