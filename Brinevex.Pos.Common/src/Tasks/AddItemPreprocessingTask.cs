/*
 * Workflow task that runs every registered order-item preprocessor on the current Order and Item,
 * then publishes AddOrderItemEvent and records whether the added item counts as promoted.
 * Preprocessors are located, sorted and initialized once, on first use, and then shared by every
 * instance of the task. After its work the task takes its default transition.
 */
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Common.Logging;

namespace Brinevex.Pos.Common.Tasks
{
    public class AddItemPreprocessingTask : Task
    {
        static readonly ILogger logger = LoggerFactory.GetLogger<AddItemPreprocessingTask>();

        /// <summary>
        /// Filled on the first access to Preprocessors and kept for the life of the process.
        /// </summary>
        static List<IOrderItemPreprocessor> _preprocessors = null;

        static List<IOrderItemPreprocessor> Preprocessors
        {
            get
            {
                if (_preprocessors == null)
                {
                    // Sorted by OrderAttribute.Order in ascending order; a preprocessor without
                    // the attribute sorts as int.MinValue, so it runs before any that have one.
                    _preprocessors = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IOrderItemPreprocessor>().OrderBy(t => t.GetType().GetCustomAttributes<OrderAttribute>().FirstOrDefault()?.Order ?? int.MinValue).ToList();

                    _preprocessors.ForEach(plugin =>
                    {
                        logger.Debug("Initializing order item preprocessor " + plugin.GetType().Name);

                        plugin.Initialize();
                    });
                }

                return _preprocessors;
            }
        }

        public override void Execute()
        {
            if(Preprocessors.Any())
            {
                // Order and Item are read only when at least one preprocessor exists.
                var order = this.Context.GetVariable<Order>("Order");
                var item = this.Context.GetVariable<OrderItem>("Item");

                Preprocessors.ForEach(proc => proc.Process(order, item));
            }

            DispatchAddItemEventAndSetFeaturedVariable();

            this.ChooseTransition();
        }

        private void DispatchAddItemEventAndSetFeaturedVariable()
        {
            var expandedEventRaised = this.Context.GetVariable<bool>("SKIP_PROMOTION");

            AddOrderItemEventPayload payLoad = new AddOrderItemEventPayload(Context.GetVariable<OrderItem>("Item"));
            // Subscribers read IsPromotionAllowed and may set IsFeatured, which is read back once
            // Publish returns.
            payLoad.IsPromotionAllowed = !expandedEventRaised;

            EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Publish(payLoad);

            // True only if promotion was allowed and a subscriber marked the item featured:
            // SKIP_PROMOTION false with IsFeatured true gives true, while SKIP_PROMOTION true
            // gives false either way.
            this.Context.SetVariable("IS_ITEM_PROMOTED", !expandedEventRaised && payLoad.IsFeatured);
        }
    }
}
