/*
 * Stores and reads loyalty promotions and their items in an SQLite file, building on the base
 * Repository helpers. Promotion rows live in the Promotion table and each item in PromotionItem,
 * linked by PromotionId. Insert and Update open their own connection and transaction, so the
 * header and all its items are written together or not at all. Reads come in three shapes:
 * header-only lists through PromotionRowMapper, one promotion plus a second item query through
 * PromotionItemRowMapper, and a single joined query that PromotionsExtractor folds into whole
 * promotions.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Loyalty.Local.Data.RowMappers;
using Brinevex.Pos.Loyalty.Models;
using Brinevex.Pos.Loyalty.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Loyalty.Local.Data
{
    /// <summary>
    /// Represents loyalty repository <see cref="Repository" />
    /// </summary>
    public class LoyaltyRepository : Repository
    {
        /// <summary>
        /// Keyed by the declaring type; Insert and Update use it to log a failure before rolling
        /// back and rethrowing.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string INSERT_PROMOTION = "INSERT INTO Promotion (Name, StartDate, StartTime, EndDate, EndTime, DaysOfWeek, IsEnabled) VALUES (:Name, :StartDate, :StartTime, :EndDate, :EndTime, :DaysOfWeek, :isEnabled)";
        private static readonly string UPDATE_PROMOTION = "UPDATE Promotion SET Name=:Name, StartDate=:StartDate, StartTime=:StartTime, EndDate=:EndDate, EndTime=:EndTime, DaysOfWeek=:DaysOfWeek, IsEnabled=:IsEnabled WHERE Id=:Id";
        private static readonly string DELETE_PROMOTION = "DELETE FROM Promotion WHERE Id=:Id";

        private static readonly string DELETE_ALL_PROMOTION_ITEMS = "DELETE FROM PromotionItem WHERE PromotionId=:Id";
        private static readonly string INSERT_PROMOTION_ITEM = "INSERT INTO PromotionItem (PromotionId, Uid, DiscountType, PriceType, Value, IsConditional, Quantity, ConditionType, QuantityLimit) VALUES (:PromotionId, :Uid, :DiscountType, :PriceType, :Value, :IsConditional, :Quantity, :ConditionType, :QuantityLimit)";

        /// <summary>
        /// sqlite_sequence is SQLite's own table holding the largest id issued for each
        /// AUTOINCREMENT table, so this reads the last Promotion id handed out even if that row was
        /// since deleted.
        /// </summary>
        private static readonly string GET_LAST_PROMOTION_ID = "SELECT seq FROM sqlite_sequence WHERE name='Promotion'";

        /// <summary>
        /// Header columns only, in the order PromotionRowMapper reads them (0 id through 7
        /// IsEnabled); no item data is joined.
        /// </summary>
        private static readonly string SELECT_PROMOTIONS = @"SELECT  P.id,
        P.Name,
        P.StartDate,
        P.StartTime, 
        P.EndDate, 
        P.EndTime,
        P.DaysOfWeek, 
        P.IsEnabled
FROM    Promotion P";

        /// <summary>
        /// Shared select list of sixteen columns, indexes 0–7 for the promotion and 8–15 for the
        /// item; every branch of SELECT_ACTIVE_PROMOTIONS appends one more display-name column,
        /// which lands at index 16.
        /// </summary>
        private static readonly string _PROMOTION_COLUMNS = @"SELECT  P.id,
        P.Name,
        P.StartDate,
        P.StartTime, 
        P.EndDate, 
        P.EndTime,
        P.DaysOfWeek, 
        P.IsEnabled,
        PI.Uid, 
        PI.DiscountType, 
        PI.PriceType, 
        PI.Value, 
        PI.IsConditional, 
        PI.Quantity, 
        PI.ConditionType, 
        PI.QuantityLimit";

        /// <summary>
        /// Same eight header columns as SELECT_PROMOTIONS, so the same row mapper serves both.
        /// </summary>
        private static readonly string SELECT_PROMOTION_BY_ID = @"SELECT    P.id,
                                                                            P.Name,
                                                                            P.StartDate,
                                                                            P.StartTime, 
                                                                            P.EndDate, 
                                                                            P.EndTime,
                                                                            P.DaysOfWeek, 
                                                                            P.IsEnabled FROM Promotion P WHERE P.Id=:Id";
        /// <summary>
        /// Three UNION ALL branches split items by kind: Uid 0 with DiscountType 1 gets the literal
        /// name 'Products', DiscountType 1 rows joined to ProductGroup get the group name,
        /// DiscountType 0 rows joined to Product get the product name. Inner joins drop any item
        /// whose Uid matches no row in the joined table. A promotion's rows can come from several
        /// branches and need not be adjacent, which is why PromotionsExtractor groups by id. Only
        /// EndDate is tested against :StartDate; a promotion's own StartDate is not filtered here.
        /// </summary>
        private static readonly string SELECT_ACTIVE_PROMOTIONS = @"" +
             // Global promotions
             _PROMOTION_COLUMNS + @", 'Products' FROM Promotion P INNER JOIN PromotionItem PI ON P.Id = PI.PromotionId 
                    WHERE   P.IsEnabled = 1 AND PI.Uid=0 AND PI.DiscountType=1  
                            AND (P.EndDate IS NULL OR P.EndDate >= :StartDate) 
                    UNION ALL " +
            _PROMOTION_COLUMNS + @", PG.Name FROM Promotion P INNER JOIN PromotionItem PI ON P.Id = PI.PromotionId INNER JOIN ProductGroup PG ON PG.Id=PI.Uid 
                    WHERE   P.IsEnabled = 1 AND PI.DiscountType=1 
                            AND (P.EndDate IS NULL OR P.EndDate >= :StartDate) 
                    UNION ALL " +
            _PROMOTION_COLUMNS + @", PR.Name FROM Promotion P INNER JOIN PromotionItem PI ON P.Id = PI.PromotionId INNER JOIN Product PR ON PR.Id= PI.Uid 
                    WHERE   P.IsEnabled = 1 AND PI.DiscountType= 0
                            AND (P.EndDate IS NULL OR P.EndDate >= :StartDate)";

        /// <summary>
        /// Per-promotion version of the same three-way split, without header columns, so the
        /// display name sits at index 8 where PromotionItemRowMapper reads it.
        /// </summary>
        private static readonly string SELECT_PROMOTION_ITEMS_BY_PROMOTION_ID = @"
                        SELECT  PI.Uid, 
                                PI.DiscountType, 
                                PI.PriceType, 
                                PI.Value, 
                                PI.IsConditional, 
                                PI.Quantity, 
                                PI.ConditionType, 
                                PI.QuantityLimit, 'Products' FROM PromotionItem PI WHERE PI.PromotionId=:Id AND PI.Uid=0 AND PI.DiscountType=1  
                                    UNION ALL 
		                        SELECT  
                                PI.Uid, 
                                PI.DiscountType, 
                                PI.PriceType, 
                                PI.Value, 
                                PI.IsConditional, 
                                PI.Quantity, 
                                PI.ConditionType, 
                                PI.QuantityLimit, PG.Name FROM PromotionItem PI INNER JOIN ProductGroup PG ON PG.Id=PI.Uid WHERE PI.PromotionId=:Id AND PI.DiscountType=1 
                                    UNION ALL 
		                        SELECT  
                                PI.Uid, 
                                PI.DiscountType, 
                                PI.PriceType, 
                                PI.Value, 
                                PI.IsConditional, 
                                PI.Quantity, 
                                PI.ConditionType, 
                                PI.QuantityLimit, PR.Name FROM PromotionItem PI INNER JOIN Product PR ON PR.Id= PI.Uid WHERE PI.PromotionId=:Id AND PI.DiscountType=0";

        /// <summary>
        /// These mappers are shared across calls; their code keeps no fields, and the extractor's
        /// grouping dictionary is local to each Extract call.
        /// </summary>
        private static readonly PromotionsExtractor promotionExtractor = new PromotionsExtractor();
        private static readonly PromotionRowMapper promotionRowMapper = new PromotionRowMapper();
        private static readonly PromotionItemRowMapper promotionItemRowMapper = new PromotionItemRowMapper();

        /// <summary>
        /// Dates are cut to midnight with ?.Date, so a null date stays null and a value like 14:30
        /// on a day is stored as that day at 00:00; this matches the .Date passed in
        /// GetEnabledPromotions. DaysOfWeek is written as its integer enum value.
        /// </summary>
        private static IEnumerable<SQLiteQueryParameter> GetQueryParameters(Promotion promotion)
        {
            return new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("Id", promotion.Id),
                new SQLiteQueryParameter("Name", promotion.Name),
                new SQLiteQueryParameter("StartDate", promotion.StartDate?.Date),
                new SQLiteQueryParameter("StartTime", promotion.StartTime),
                new SQLiteQueryParameter("EndDate", promotion.EndDate?.Date),
                new SQLiteQueryParameter("EndTime", promotion.EndTime),
                new SQLiteQueryParameter("DaysOfWeek", (int)promotion.DaysOfWeek),
                new SQLiteQueryParameter("IsEnabled", promotion.IsEnabled)
            };
        }

        /// <summary>
        /// Inserts provided promotion
        /// </summary>
        /// <param name="promotion">Promotion to insert</param>
        /// <returns>True on success, otherwise false</returns>
        public bool Insert(Promotion promotion)
        {
            // A new connector per call on DataFile; every statement below is passed the same open
            // connection so all of them run inside the one transaction.
            using (var connector = new Connector(this.DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        long id = 0;

                        try
                        {
                            // The out id receives the new promotion's id from the connector; it
                            // stays 0 unless the call sets it.
                            connector.Execute(INSERT_PROMOTION,
                                GetQueryParameters(promotion),
                                connection,
                                out id);

                            // Items are written only once a positive id exists, because each item
                            // row needs it as PromotionId.
                            if (id > 0)
                            {
                                // Assigned before the loop since GetPromotionItemQueryParameters
                                // reads promotion.Id for every item.
                                promotion.Id = id;

                                foreach (var item in promotion.Items)
                                {
                                    connector.Execute(INSERT_PROMOTION_ITEM,
                                        GetPromotionItemQueryParameters(promotion, item),
                                        connection);
                                }
                            }

                            // Commits even when id is 0, in which case no items were written and
                            // the method returns false.
                            transaction.Commit();

                            return id > 0;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            // Undoes the header row and any items already inserted before the
                            // exception is passed on to the caller.
                            transaction.Rollback();

                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates provided promotion
        /// </summary>
        /// <param name="promotion">Promotion to update</param>
        /// <returns>True on success, otherwise false</returns>
        public bool Update(Promotion promotion)
        {
            // Same connection-and-transaction shape as Insert so the header update and the item
            // rewrite succeed or fail together.
            using (var connector = new Connector(this.DataFile))
            {

                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            var queryParameters = GetQueryParameters(promotion).ToList();
                            queryParameters.Add(new SQLiteQueryParameter("Id", promotion.Id));

                            connector.Execute(UPDATE_PROMOTION, queryParameters, connection);

                            // Items are replaced wholesale: every existing row for this promotion
                            // is deleted and the current list reinserted, so an item removed from
                            // promotion.Items disappears and a failure anywhere rolls back to the
                            // old set.
                            connector.Execute(DELETE_ALL_PROMOTION_ITEMS,
                                SQLiteQueryParameter.Single("Id", promotion.Id),
                                connection);

                            foreach (var item in promotion.Items)
                            {
                                connector.Execute(INSERT_PROMOTION_ITEM,
                                    GetPromotionItemQueryParameters(promotion, item),
                                    connection);
                            }

                            transaction.Commit();

                            // Returns true whenever no exception was thrown, whether or not the
                            // UPDATE matched a row.
                            return true;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            // Restores both the header and the deleted items before the exception
                            // is rethrown.
                            transaction.Rollback();

                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens one item into the PromotionItem columns: Target goes to DiscountType, the
        /// nested Condition fields become Quantity, ConditionType and QuantityLimit, and a null
        /// item id is stored as Uid 0, the value the read queries label 'Products' when
        /// DiscountType is 1.
        /// </summary>
        private static IEnumerable<SQLiteQueryParameter> GetPromotionItemQueryParameters(Promotion promotion, PromotionItem item)
        {
            return new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("PromotionId", promotion.Id),
                new SQLiteQueryParameter("DiscountType", (int)item.Target),
                new SQLiteQueryParameter("Uid", item.Item.Id ?? 0),
                new SQLiteQueryParameter("PriceType", (int)item.PriceType),
                new SQLiteQueryParameter("Value", item.Value),
                new SQLiteQueryParameter("IsConditional", item.IsConditional),
                new SQLiteQueryParameter("Quantity", item.Condition.Quantity),
                new SQLiteQueryParameter("ConditionType", (int)item.Condition.ConditionType),
                new SQLiteQueryParameter("QuantityLimit", item.Condition.QuantityLimit)
            };
        }

        /// <summary>
        /// Deletes promotion with the provided id
        /// </summary>
        /// <param name="promotionId">Promotion id to delete</param>
        public void Delete(object promotionId)
        {
            // Uses the base Execute, so this runs in its own statement outside any transaction
            // here; the SQL names only the Promotion table.
            this.Execute(DELETE_PROMOTION,
                SQLiteQueryParameter.Single("Id", promotionId));
        }

        /// <summary>
        /// Gets all promotions
        /// </summary>
        /// <returns>List of promotions</returns>
        public IEnumerable<Promotion> GetPromotions()
        {
            // Items are left as the mapper creates them, since PromotionRowMapper reads header
            // columns only.
            return this.GetList(SELECT_PROMOTIONS, promotionRowMapper);
        }

        /// <summary>
        /// Gets promotion identified by the provided id
        /// </summary>
        /// <param name="id">Promotion id</param>
        /// <returns>Found promotion</returns>
        public Promotion GetPromotion(object id)
        {
            // Null when no row has this id, in which case the item query is skipped and null is
            // returned.
            var promotion = this.Get(SELECT_PROMOTION_BY_ID, SQLiteQueryParameter.Single("Id", id), promotionRowMapper);

            if (promotion != null)
            {
                // Second round trip for the items; rows come back grouped by the three UNION
                // branches, not in insert order.
                promotion.Items = this.GetList(SELECT_PROMOTION_ITEMS_BY_PROMOTION_ID, SQLiteQueryParameter.Single("Id", id), promotionItemRowMapper).ToList();
            }

            return promotion;
        }

        /// <summary>
        /// Gets enabled promotions
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <returns>A list of enabled promotions</returns>
        public IEnumerable<Promotion> GetEnabledPromotions(DateTime startDate)
        {
            // startDate.Date drops the time so it compares against EndDate stored at midnight: a
            // call at 2:30 pm still includes a promotion whose EndDate is that same day.
            return this.GetList(SELECT_ACTIVE_PROMOTIONS, SQLiteQueryParameter.Single("StartDate", startDate.Date), promotionExtractor);
        }

        /// <summary>
        /// Gets last promotion identifier
        /// </summary>
        /// <returns>Last promotion id</returns>
        public int GetLastPromotionId()
        {
            // The sequence value is read as long and narrowed; Convert.ToInt32 throws
            // OverflowException if it exceeds int.MaxValue.
            return Convert.ToInt32(this.Get<long>(GET_LAST_PROMOTION_ID));
        }
    }
}
