using System;
using System.Collections.Generic;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty;
using Brinevex.Pos.Loyalty.Local.Services;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Loyalty.Services;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    [Collection(TillCollection.Name)]
    public class LoyaltyTests
    {
        /// <summary>
        /// A promotion saved in the Lite storage, active all day, gives its discount to the order
        /// item of its product through the promotion handler the sale's promotions step runs, and
        /// leaves an item of another product alone.
        /// </summary>
        [Fact]
        public void PromotionAppliesItsDiscountToAMatchingItemOnly()
        {
            using (var till = new Till())
            {
                var tea = till.Product("Tea", 2m, 10m);
                var water = till.Product("Water", 1m, 10m);
                var loyalty = new LoyaltyService(till.Db.File);
                var promotion = new Promotion { Name = "Tea week", StartTime = new DateTime(1970, 1, 1, 0, 0, 0), EndTime = new DateTime(1970, 1, 1, 23, 59, 0) };
                promotion.Items.Add(new PromotionItem { Item = tea, Target = DiscountTarget.Product, PriceType = PromotionPriceType.Discount, Value = 10m });
                Assert.True(loyalty.Save(promotion));

                BrinevexContainer.Register<ILoyaltyService>(loyalty);
                var promotions = new PromotionService();
                BrinevexContainer.Register(promotions);
                try
                {
                    var handler = new PromotionHandlerPlugin();
                    var teaOrder = till.NewOrder();
                    var teaItem = new OrderItem { Product = tea, Price = tea.Price, Quantity = 1 };
                    handler.ApplyPromotion(teaOrder, teaItem);
                    var waterOrder = till.NewOrder();
                    var waterItem = new OrderItem { Product = water, Price = water.Price, Quantity = 1 };
                    handler.ApplyPromotion(waterOrder, waterItem);

                    Assert.Equal((10m, true), (teaItem.Discount.Value, teaItem.IsFeatured));
                    Assert.Equal((0m, false), (waterItem.Discount.Value, waterItem.IsFeatured));
                }
                finally
                {
                    EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Unsubscribe((Action<AddOrderItemEventPayload>)Delegate.CreateDelegate(typeof(Action<AddOrderItemEventPayload>), promotions, "OnAddingItem"));
                    EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Unsubscribe((Action<PromotionChangedPayload>)Delegate.CreateDelegate(typeof(Action<PromotionChangedPayload>), promotions, "OnPromotionChanged"));
                    BrinevexContainer.Register<PromotionService>(null);
                    BrinevexContainer.Register<ILoyaltyService>(null);
                }
            }
        }
    }
}
