/*
 * Defines the storage contract for promotions: listing them, fetching one by an untyped id,
 * saving, deleting, listing those enabled for a start date and reading the last promotion id.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Loyalty
{
    /// <summary>
    /// Service for all Loyalty-related operations.
    /// </summary>
    public interface ILoyaltyService
    {
        IEnumerable<Promotion> GetPromotions();
        Promotion GetPromotion(object id);
        bool Save(Promotion promotion);
        void Delete(object promotionId);
        IEnumerable<Promotion> GetEnabledPromotions(DateTime startDate);
        int GetLastPromotionId();
    }
}
