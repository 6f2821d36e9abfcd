/*
 * Applies active promotions to one order item, changing that item and other lines of the order in
 * place. ApplyPromotion checks each active promotion for a matching promotion item. It then either
 * sets the price or discount directly, or, for conditional items, runs ConditionalApply.
 * ConditionalApply groups qualifying lines into bundles named by a random id, matching lines
 * either by product or by product-group ancestry, and uses Limit or Config rules to decide when a
 * bundle forms. The promotion service is resolved from the container on first use and then reused.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Loyalty.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Loyalty
{
    public class PromotionHandlerPlugin : IPromotionHandler
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PromotionService _service;

        /// <summary>
        /// Resolves PromotionService from the container on the first access and caches it in
        /// _service for later calls.
        /// </summary>
        private PromotionService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = BrinevexContainer.Resolve<PromotionService>();
                }

                return _service;
            }
        }

        /// <summary>
        /// A new GUID in "N" format gives 32 hex digits without hyphens, upper-cased here, so every
        /// bundle gets a distinct id.
        /// </summary>
        private static string GetBundleIdentifier()
        {
            return System.Guid.NewGuid().ToString("N").ToUpper();
        }

        /// <summary>
        /// Sums quantities of order lines for the same product Uid that have no bundle yet; for
        /// example, unbundled lines of 2 and 1 give 3.
        /// </summary>
        private static decimal GetUnbundledQuantity(IEnumerable<OrderItem> items, OrderItem item)
        {
            return items.Where(x => x.Bundle == null && x.Product.Uid.Equals(item.Product.Uid)).Sum(x => x.Quantity);
        }

        /// <summary>
        /// Check if given promotion item belongs to given item. Checks if item is within promotion group.
        /// </summary>
        private bool BelongsToPromotionGroup(OrderItem item, PromotionItem promotionItem)
        {
            // Walks from the product's group up through each parent, looked up by Uid in
            // ProductFacade, until a group has no parent; a match at any level puts the item under
            // the promotion group.
            for (var group = item.Product.Group; group != null; group = ProductFacade.Instance.ProductGroups[group.Uid].Group)
            {
                if (group.Uid.Equals(promotionItem.Item.Uid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing unless the condition Quantity is above zero. Matching lines are those under
        /// the promotion group, or with the same product Uid for product promotions. Limit bundles
        /// unbundled lines while the total stays within Quantity + QuantityLimit, or else joins an
        /// existing bundle with room. Config joins the first matching line's bundle, or starts a
        /// new bundle once the unbundled quantity reaches Quantity.
        /// </summary>
        private void ConditionalApply(Order order, OrderItem item, PromotionItem promotionItem)
        {
            var condition = promotionItem.Condition;

            if (condition.Quantity > 0)
            {
                if (promotionItem.IsProductGroup)
                {
                    var items = order.Where(x => BelongsToPromotionGroup(x, promotionItem)).ToList();

                    if (condition.ConditionType == PromotionConditionType.Limit)
                    {
                        // Counts only group lines not flagged IsBundled, so lines already in a
                        // bundle do not help reach the threshold.
                        var current = items.Where(x => x.IsBundled == false).Sum(x => x.Quantity);

                        // The cap is threshold plus limit. For example, Quantity 3 and
                        // QuantityLimit 2 give 5: with 3 unbundled and an incoming item of 1, 3 >=
                        // 3 and 4 <= 5, so a bundle forms.
                        var maxQty = promotionItem.Condition.Quantity + promotionItem.Condition.QuantityLimit;

                        if (current >= condition.Quantity && current + item.Quantity <= maxQty)
                        {
                            var newBundle = GetBundleIdentifier();

                            var existed = false;

                            // Add bundle picker for existing items
                            foreach (var i in items.Where(x => x.Bundle == null))
                            {
                                i.Bundle = newBundle;
                                i.HasChanges = true;
                                i.IsFeatured = true;
                                existed = true;
                            }

                            // The incoming item gets the promotion only if at least one existing
                            // line was put in the new bundle; otherwise the method ends with the
                            // item unchanged.
                            if (existed)
                            {
                                Apply(item, promotionItem);
                                item.Bundle = newBundle;

                                // Proceed only if existing items were found
                                return;
                            }
                        }
                        else
                        {
                            // When the threshold or cap check fails and QuantityLimit is above 1,
                            // the item joins the first existing bundle whose summed quantity plus
                            // the item still fits the cap. With a cap of 5, a bundle of 4 takes an
                            // item of 1 but not one of 2.
                            if (condition.QuantityLimit > 1)
                            {
                                // Quantity limit is set to higher than 1. Check if enough of items with BundleId was found.
                                var bundle = items.Where(i => i.Bundle != null).GroupBy(i => i.Bundle).Select(
                                    g => new { BundleId = g.Key, BundleQuantity = g.Sum(x => x.Quantity) })
                                    .FirstOrDefault(x => x.BundleQuantity + item.Quantity <= maxQty);

                                if (bundle != null)
                                {
                                    Apply(item, promotionItem, bundle.BundleId);

                                    return;
                                }
                            }
                        }
                    }
                    else if (condition.ConditionType == PromotionConditionType.Config)
                    {
                        // Check if any previously had bundle picker & apply on all with same amount
                        var bundle = items.FirstOrDefault()?.Bundle;

                        // Only the first group line's bundle is read; if it has one, the incoming
                        // item joins that bundle at the promotion price.
                        if (bundle != null)
                        {
                            // Apply for current item
                            Apply(item, promotionItem, bundle);

                            return;
                        }

                        // Count current items and see if amount matches. If so, add bundle picker & apply
                        if (items.Where(x => x.IsBundled == false).Sum(x => x.Quantity) >= condition.Quantity)
                        {
                            // Every group line, bundled or not, is re-priced and moved into the
                            // fresh bundle, and then the incoming item joins it too.
                            bundle = GetBundleIdentifier();
                            foreach (var i in items)
                            {
                                i.HasChanges = true;
                                i.IsFeatured = true;
                                Apply(i, promotionItem, bundle);
                            }

                            Apply(item, promotionItem, bundle);
                        }
                    }
                }
                else
                {
                    // Product promotions follow the same Limit and Config rules as the group
                    // branch, but they match lines by product Uid.
                    if (condition.ConditionType == PromotionConditionType.Limit)
                    {
                        var maxQty = promotionItem.Condition.Quantity + promotionItem.Condition.QuantityLimit;

                        var current = GetUnbundledQuantity(order, item);

                        if (current >= condition.Quantity && current + item.Quantity <= maxQty)
                        {
                            var newBundle = GetBundleIdentifier();

                            var existed = false;

                            // Add bundle picker for existing items
                            foreach (var i in order.Where(x => x.Bundle == null && x.Product.Uid.Equals(item.Product.Uid)))
                            {
                                i.Bundle = newBundle;
                                i.HasChanges = true;
                                i.IsFeatured = true;
                                existed = true;
                            }

                            // As in the group branch, the incoming item is priced and bundled only
                            // when existing lines of the same product were bundled.
                            if (existed)
                            {
                                Apply(item, promotionItem);
                                item.Bundle = newBundle;
                            }

                            // Proceed only if existing items were found
                            return;
                        }
                        else
                        {
                            // Same fallback as for groups: join the first bundle of this product
                            // whose quantity plus the incoming quantity stays within the cap.
                            if (condition.QuantityLimit > 1)
                            {
                                // Quantity limit is set to higher than 1. Check if enough of items with BundleId was found.
                                var bundle = order.Where(i => i.Bundle != null && i.Product.Uid.Equals(item.Product.Uid))
                                    .GroupBy(i => i.Bundle).Select(
                                    g => new { BundleId = g.Key, BundleQuantity = g.Sum(x => x.Quantity) })
                                    .FirstOrDefault(x => x.BundleQuantity + item.Quantity <= maxQty);

                                if (bundle != null)
                                {
                                    Apply(item, promotionItem, bundle.BundleId);

                                    return;
                                }
                            }
                        }
                    }
                    else if (condition.ConditionType == PromotionConditionType.Config)
                    {
                        // Check if any previously had bundle picker & apply on all with same amount
                        var bundle = order.Where(x => x.Product.Uid.Equals(item.Product.Uid)).FirstOrDefault()?.Bundle;

                        // The bundle is taken from the first order line of this product; a
                        // non-null bundle there makes the incoming item join it.
                        if (bundle != null)
                        {
                            // Apply for current item
                            Apply(item, promotionItem, bundle);

                            return;
                        }

                        // Count current items and see if amount matches. If so, add bundle picker & apply
                        if (GetUnbundledQuantity(order, item) >= condition.Quantity)
                        {
                            // Once unbundled quantity of this product reaches the threshold, all
                            // its lines move into a new bundle at the promotion price, followed by
                            // the incoming item.
                            bundle = GetBundleIdentifier();
                            foreach (var i in order.Where(x => x.Product.Uid.Equals(item.Product.Uid)))
                            {
                                i.HasChanges = true;
                                i.IsFeatured = true;
                                Apply(i, promotionItem, bundle);
                            }

                            Apply(item, promotionItem, bundle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Value is a discount when PriceType is Discount, and the unit price otherwise. A null
        /// bundle argument keeps whatever bundle the item already has.
        /// </summary>
        private static void Apply(OrderItem item, PromotionItem promotionItem, string bundle = null)
        {
            if (promotionItem.PriceType == PromotionPriceType.Discount)
            {
                item.Discount.Value = promotionItem.Value;
                item.DiscountAppliedType = DiscountAppliedType.Promotion;
            }
            else
            {
                item.Price = promotionItem.Value;
            }

            item.IsFeatured = true;

            if (bundle != null)
            {
                item.Bundle = bundle;
            }

            // New items are not flagged HasChanges; only items that already existed are marked as
            // changed.
            if (!item.IsNew)
            {
                item.HasChanges = true;
            }
        }
        public void Initialize()
        {

        }
        /// <summary>
        /// Returns early for zero or negative quantities and when there are no promotions at all.
        /// Every active promotion with a matching item is applied in turn, so a later match
        /// overwrites the price, discount or bundle set by an earlier one.
        /// </summary>
        public void ApplyPromotion(Order order, OrderItem item)
        {
            if (item.Quantity <= 0)
            {
                return;
            }

            if (!Service.Promotions.Any())
            {
                return;
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Check promotions for item {item.Product.Name}");
            }

            foreach (var promotion in Service.Promotions.Where(x => x.IsActive))
            {
                // A null result from GetPromotionItem means this promotion does not cover the
                // item, and it is skipped.
                var promotionItem = Service.GetPromotionItem(promotion, item);
                if (promotionItem != null)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Promotion item matched. Applying promotion.");
                    }

                    if (promotionItem.IsConditional)
                    {
                        ConditionalApply(order, item, promotionItem);
                    }
                    else
                    {
                        Apply(item, promotionItem);
                    }
                }
            }
        }
    }
}
