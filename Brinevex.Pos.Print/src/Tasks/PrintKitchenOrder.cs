/*
 * Prints kitchen orders either through pluggable handlers or directly. The handlers are found and
 * initialized once per process and shared by every instance. When any handler is enabled, all of
 * them run in turn, each started from the previous one's Completed event, and the workflow moves
 * on only after the last one finishes. Otherwise, new uncanceled lines and confirmed canceled
 * lines go to a kitchen ticket.
 */
using Brinevex.Modularity.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print.Tasks
{
    public class PrintKitchenOrder : PrintTask
    {
        private static readonly List<IKitchenOrderHandler> handlers;

        private int index;

        static PrintKitchenOrder()
        {
            handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IKitchenOrderHandler>().ToList();

            handlers.ForEach(x => x.Initialize());
        }

        public override void Execute()
        {
            if (handlers.Any(x => x.IsEnabled))
            {
                // Each run starts from the first handler.
                index = 0;
                RunNextHandler();
            }
            else
            {
                if (PrintService != null)
                {
                    var orders = Order.Where(x => (x.IsNew && !x.IsCanceled) || (x.IsConfirmed && x.IsCanceled));

                    if (orders.Any())
                    {
                        PrintService.PrintKitchenTicket(orders);
                    }
                }

                ChooseTransition();
            }
        }

        private void RunNextHandler()
        {
            var handler = handlers[index];

            index++;

            handler.Completed += OnHandlerCompleted;

            handler.Execute(Order);
        }

        private void OnHandlerCompleted(object sender, EventArgs e)
        {
            ((IKitchenOrderHandler)sender).Completed -= OnHandlerCompleted;

            // With three handlers, index becomes 1, 2 and then 3 as each one starts. After the
            // third finishes, 3 is not below 3, so the transition runs.
            if (index < handlers.Count)
            {
                RunNextHandler();
            }
            else
            {
                ChooseTransition();
            }
        }
    }
}
