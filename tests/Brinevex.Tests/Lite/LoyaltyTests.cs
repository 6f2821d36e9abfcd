/*
 * Runs one promotion through the sale flow on a test till with Lite storage. The test saves the
 * promotion, checks its discount on a matching order item, checks the payment page's customer
 * selection, then edits the promotion and stores it again. It sets up process-wide state for this:
 * container registrations, a module catalog entry for the promotion handler, and PromotionsTask's
 * cached handlers. The finally block puts that state back so later tests do not see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Tasks;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Loyalty;
using Brinevex.Pos.Loyalty.Local.Services;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Loyalty.Services;
using Brinevex.Pos.Loyalty.ViewModels.Promotions;
using Brinevex.Pos.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Lite
{
    /// <summary>
    /// Shares an xUnit collection with the other till tests, so none of them runs in parallel with
    /// this one.
    /// </summary>
    [Collection(TillCollection.Name)]
    public class LoyaltyTests
    {
        /// <summary>
        /// A promotion saved in the Lite storage, active all day, gives its discount to the order
        /// item of its product through the promotion handler the sale's promotions step runs, and
        /// leaves an item of another product alone; on the payment page a customer with a discount
        /// on that product, and then no customer, leave the promotion's discount. Its editor then
        /// removes the tea, gives the water a fixed price with a limited condition and ticks the
        /// weekdays, as PromotionView does, and the promotion is stored and read back with them.
        /// </summary>
        [Fact]
        public void PromotionAppliesItsDiscountToAMatchingItemOnlyAndACustomerDiscountLeavesIt()
        {
            using (var till = new Till())
            {
                var tea = till.Product("Tea", 4m, 10m);
                var water = till.Product("Water", 1m, 10m);
                // Given the till's database file, so what it saves lands in the database the sale
                // reads.
                var loyalty = new LoyaltyService(till.Db.File);
                var promotion = new Promotion { Name = "Tea week", StartTime = new DateTime(1970, 1, 1, 0, 0, 0), EndTime = new DateTime(1970, 1, 1, 23, 59, 0) };
                promotion.Items.Add(new PromotionItem { Item = tea, Target = DiscountTarget.Product, PriceType = PromotionPriceType.Discount, Value = 25m });
                Assert.True(loyalty.Save(promotion));
                var customer = new Customer { Name = "Acme", Discounts = new List<CustomerDiscount> { new CustomerDiscount { DiscountType = DiscountTarget.Product, Item = tea, Value = 10m } } };
                BrinevexContainer.Resolve<ICustomerService>().Save(customer);

                BrinevexContainer.Register<ILoyaltyService>(loyalty);
                var promotions = new PromotionService();
                BrinevexContainer.Register(promotions);
                // The module catalog holds the Loyalty module's handler; the promotions step keeps the
                // handlers it first finds for the process, so it looks them up again here.
                var manager = new ModuleManager(new DirectoryModuleCatalog(till.Db.Folder));
                // Adds the Loyalty module's handler type to the catalog directly, marked for
                // on-demand initialization; the next line makes the manager reachable through
                // ItemsLocator.
                manager.Catalog.Add(new CatalogItem(typeof(PromotionHandlerPlugin).FullName, typeof(PromotionHandlerPlugin)) { InitializationType = InitializationType.OnDemand });
                BrinevexContainer.Register(new ItemsLocator(manager));
                var handlers = typeof(PromotionsTask).GetField("_handlers", BindingFlags.NonPublic | BindingFlags.Static);
                handlers.SetValue(null, null);
                try
                {
                    // The water goes into an order of its own, so the tea's order holds only the
                    // tea, which the payment page later checks with Single.
                    var waterItem = till.Add(till.NewOrder(), water, 1);
                    var order = till.NewOrder();
                    var teaItem = till.Add(order, tea, 1);

                    // 25% off the tea's 4.00 leaves 3.00, and the item is marked as featured.
                    Assert.Equal((25m, true, 3m), (teaItem.Discount.Value, teaItem.IsFeatured, teaItem.Total));
                    Assert.Equal((0m, false), (waterItem.Discount.Value, waterItem.IsFeatured));

                    till.SaveOrder(order);
                    till.Replace("Brinevex.Pos.Payment", ("Payments.DisplayTotal", typeof(FirstTransitionStep)));
                    till.Run("Brinevex.Pos.Payment", ("Order", order));
                    // The order as the payment page holds it, read again after each customer
                    // change.
                    var paying = PaymentViewModel.Current.Order;
                    PaymentViewModel.Current.SelectCustomer(customer);
                    Assert.Equal(3m, paying.Single().Total);
                    PaymentViewModel.Current.SelectCustomer(null);
                    Assert.Equal(3m, paying.Single().Total);

                    var editor = new PromotionViewModel { Promotion = loyalty.GetPromotion(promotion.Id) };
                    // The water is added after the tea, so First is still the tea; removing it
                    // leaves the water as the only item.
                    editor.AddItem.Execute(editor.Products.Single(x => x.Name == "Water"));
                    editor.RemovePromotionItem.Execute(editor.Items.First());
                    var fixedPrice = editor.Items.Single();
                    fixedPrice.PriceType = PromotionPriceType.FixedPrice;
                    fixedPrice.IsConditional = true;
                    fixedPrice.ConditionType = PromotionConditionType.Limit;
                    fixedPrice.Condition.Quantity = 2m;
                    fixedPrice.Condition.QuantityLimit = 1m;
                    editor.AllDays = false;
                    foreach (var day in new[] { PromotionDayOfWeek.Monday, PromotionDayOfWeek.Tuesday, PromotionDayOfWeek.Wednesday, PromotionDayOfWeek.Thursday, PromotionDayOfWeek.Friday })
                    {
                        editor.AddDayOfWeek(day);
                    }
                    editor.Save();

                    // Read again from storage, so the asserts check what was saved rather than the
                    // editor's objects.
                    var stored = loyalty.GetPromotion(promotion.Id);
                    var item = stored.Items.Single();
                    Assert.Equal(("Water", PromotionPriceType.FixedPrice, true, PromotionConditionType.Limit, 2m, 1m), (item.Item.Name, item.PriceType, item.IsConditional, item.Condition.ConditionType, item.Condition.Quantity, item.Condition.QuantityLimit));
                    // The five ticked weekdays are stored as one combined value, 31.
                    Assert.Equal((PromotionDayOfWeek)31, stored.DaysOfWeek);
                    // The promotion runs all day but only on weekdays, so it is active only when
                    // the test runs from Monday to Friday.
                    Assert.Equal(DateTime.Today.DayOfWeek != DayOfWeek.Saturday && DateTime.Today.DayOfWeek != DayOfWeek.Sunday, stored.IsActive);
                }
                finally
                {
                    // Removes the service's OnAddingItem handler from the process-wide aggregator.
                    // A delegate built by name on the same instance and method equals any other
                    // delegate for that instance and method.
                    EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Unsubscribe((Action<AddOrderItemEventPayload>)Delegate.CreateDelegate(typeof(Action<AddOrderItemEventPayload>), promotions, "OnAddingItem"));
                    EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Unsubscribe((Action<PromotionChangedPayload>)Delegate.CreateDelegate(typeof(Action<PromotionChangedPayload>), promotions, "OnPromotionChanged"));
                    // The test's services are replaced with null in the container, so later tests
                    // do not resolve them.
                    BrinevexContainer.Register<PromotionService>(null);
                    BrinevexContainer.Register<ILoyaltyService>(null);
                    // Cleared again, so the next PromotionsTask looks its handlers up anew instead
                    // of keeping those found in this test's catalog.
                    handlers.SetValue(null, null);
                }
            }
        }
    }
}
