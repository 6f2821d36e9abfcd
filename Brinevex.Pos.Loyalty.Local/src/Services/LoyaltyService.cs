using Brinevex.Common.Logging;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Local.Data;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Storage.Local.Services;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Loyalty.Local.Services
{
    /// <summary>
    /// Represents loyalty service
    /// </summary>
    public class LoyaltyService : LocalService, ILoyaltyService
    {
        /// <summary>
        /// Created in both constructors, so it is never null after construction.
        /// </summary>
        private LoyaltyRepository repo;

        /// <summary>
        /// Initializes new instance of the <see cref="LoyaltyService"/>
        /// </summary>
        public LoyaltyService()
        {
            this.InitializeRepositories();
        }

        /// <summary>
        /// Initializes new instance of the <see cref="LoyaltyService"/> with the provided data file
        /// </summary>
        /// <param name="dataFile">Data file</param>
        public LoyaltyService(string dataFile)
            : base(dataFile)
        {
            this.InitializeRepositories();
        }

        /// <summary>
        /// Called after the base constructor has run, so the repository sees the data file chosen
        /// there.
        /// </summary>
        private void InitializeRepositories()
        {
            repo = this.InitializeRepository<LoyaltyRepository>();
        }

        /// <summary>
        /// Gets all promotions
        /// </summary>
        /// <returns>List of promotions</returns>
        public IEnumerable<Promotion> GetPromotions()
        {
            return repo.GetPromotions();
        }

        /// <summary>
        /// Saves provided promotion
        /// </summary>
        /// <param name="promotion">Promotion</param>
        /// <returns>True is succeeded, otherwise false</returns>
        public bool Save(Promotion promotion)
        {
            // A null Id means the promotion has never been stored; any other value, including
            // zero, goes to Update.
            if (promotion.Id == null)
                return repo.Insert(promotion);

            // Update returns true or throws, so false can only come from Insert when no row id was
            // produced.
            return repo.Update(promotion);

        }

        /// <summary>
        /// Deletes promotion with the provided id
        /// </summary>
        /// <param name="promotionId">Promotion id to delete</param>
        public void Delete(object promotionId)
        {
            repo.Delete(promotionId);
        }

        /// <summary>
        /// Gets promotion identified by the provided id
        /// </summary>
        /// <param name="id">Promotion id</param>
        /// <returns>Found promotion</returns>
        public Promotion GetPromotion(object id)
        {
            return repo.GetPromotion(id);
        }

        /// <summary>
        /// Gets enabled promotions
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <returns>A list of enabled promotions</returns>
        public IEnumerable<Promotion> GetEnabledPromotions(DateTime startDate)
        {
            // Delegates directly; the repository compares only the date part, so the time of
            // startDate is ignored.
            return repo.GetEnabledPromotions(startDate);
        }

        /// <summary>
        /// Gets last promotion identifier
        /// </summary>
        /// <returns>Last promotion id</returns>
        public int GetLastPromotionId()
        {
            // Reads the table's autoincrement counter, which can be higher than any existing Id
            // after deletes.
            return repo.GetLastPromotionId();
        }
    }
}
