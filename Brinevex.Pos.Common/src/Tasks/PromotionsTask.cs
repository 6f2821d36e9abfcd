/*
 * Applies each promotion handler, in order, to the order and the current "Item", unless the
 * "SKIP_PROMOTION" variable is true. It then moves on.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
	public class PromotionsTask : BrinevexWorkflowTask
	{
        private static List<IPromotionHandler> _handlers;
		public List<IPromotionHandler> Handlers
		{
			get 
			{
				if (_handlers == null)
				{
					// Handlers without an OrderAttribute sort first because they get int.MinValue;
					// the rest follow by ascending Order. For example, none, 2, 1 gives none, 1,
					// 2. The list is static, so sorting and Initialize happen once for all
					// instances.
					_handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IPromotionHandler>()
						.OrderBy(t => t.GetType().GetCustomAttributes<OrderAttribute>().FirstOrDefault()?.Order ?? int.MinValue)
						.ToList();

                    _handlers.ForEach(plugin => plugin.Initialize());
                }

				return _handlers;
			}
		}

        public override bool AcceptsBack
        {
            get { return false; }
        }

		public override void Execute()
		{
            if (!Context.GetVariable<bool>("SKIP_PROMOTION"))
            {
                var item = Context.GetVariable<OrderItem>("Item");

                Handlers.ForEach(handler => handler.ApplyPromotion(Order, item));
            }

			ChooseTransition();
		}
	}
}
