/*
 * Flags order items that fall under a currently active promotion. Enabled promotions for the
 * session's business day are loaded lazily from the loyalty service and cached. A
 * PromotionChangedEvent clears the cache so that the next read reloads it. On each
 * AddOrderItemEvent the cached promotions are filtered by IsActive, and the item is matched
 * against them first by exact product and then by walking up its chain of product groups.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Loyalty.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Loyalty.Services
{
    public class PromotionService
    {
        List<Promotion> _promotions;

        public List<Promotion> Promotions
        {
            get
            {
                if (_promotions == null)
                {
                    _promotions = BrinevexContainer.Resolve<ILoyaltyService>().GetEnabledPromotions(Session.BusinessDay).ToList();
                }

                return _promotions;
            }
        }

        public PromotionService()
        {
            // Subscribe for adding item
            EventAggregator.Instance.GetEvent<AddOrderItemEvent>().Subscribe(OnAddingItem);

            EventAggregator.Instance.GetEvent<PromotionChangedEvent>().Subscribe(OnPromotionChanged);
        }

        private void OnPromotionChanged(PromotionChangedPayload obj)
        {
            // Only drops the cache; the reload happens on the next read of Promotions.
            _promotions = null;
        }

        private void OnAddingItem(AddOrderItemEventPayload payload)
        {
            // The first matching active promotion is enough: the payload is marked and the search
            // stops.
            foreach (var promotion in Promotions.Where(x => x.IsActive))
            {
                if (GetPromotionItem(promotion, payload.Item) != null)
                {
                    payload.IsFeatured = true;
                    return;
                }
            }
        }

        public PromotionItem GetPromotionItem(Promotion promotion, OrderItem item)
        {
            // First try to get promotion for exact product
            var promotionItem = promotion.Items.FirstOrDefault(x => x.IsProduct && x.Item.Uid.Equals(item.Product.Uid));

            if (promotionItem != null)
            {
                return promotionItem;
            }

            // Second try to get perent group
            var parentGroup = item.Product.Group;

            // Each pass checks one group level and then moves to that group's parent through the
            // product facade's group lookup. It stops at the first match or when no parent is
            // left, so null means no entry of this promotion covers the item.
            while (promotionItem == null && parentGroup != null)
            {



                promotionItem = promotion.Items.FirstOrDefault(x => x.IsProductGroup && x.Item.Uid.Equals(parentGroup.Uid));

                if (promotionItem != null)
                {
                    break;
                }

                parentGroup = Singleton<ProductFacade>.Instance.ProductGroups[parentGroup.Uid].Group;
            }
            return promotionItem;
        }
    }
}
