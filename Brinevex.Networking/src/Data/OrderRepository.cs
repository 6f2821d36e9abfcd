/*
 * Stores and reads point-of-sale orders and their items in SQL Server through parameterized SQL
 * held in static strings. An order is found by its number together with its user, and most
 * statements select it by that pair; a few act on the row Id once it is known. Save and Transfer
 * open their own connection and transaction and pass the transaction to each Connector call, so
 * that their inserts and updates commit or roll back together. The remaining methods each run one
 * statement through the base repository, and row mappers and the extractor turn result rows back
 * into models.
 */
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Networking.Data
{
    public class OrderRepository : EntityRepository<Order>
    {
        /// <summary>
        /// Shared by all instances and used only in the failure paths of Save and Transfer.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<OrderRepository>();

        /// <summary>
        /// Returns one row per order item and tax. The LEFT JOINs keep items whose product has no
        /// tax (the Tax columns are then null) and orders without a customer. The INNER JOINs drop
        /// an order that has no items, so such an order reads back as no rows. Several columns
        /// share a name, such as Id and Discount, so their position in this list is what tells them
        /// apart.
        /// </summary>
        private static readonly string SELECT_ORDER_BY_NUMBER_AND_USER_ID = @"  SELECT  O.Id, 
                                                                                        O.Number, 
                                                                                        O.UserId, 
                                                                                        O.Discount,   
                                                                                        O.DiscountType,   
                                                                                        I.Id,      
                                                                                        I.RoundNumber, 
                                                                                        I.Quantity, 
                                                                                        I.Price, 
                                                                                        I.IsLocked, 
                                                                                        I.Discount,
                                                                                        I.DiscountType,
                                                                                        I.IsFeatured,        
                                                                                        I.DateCreated,
                                                                                        P.Id, 
                                                                                        P.ProductGroupId, 
                                                                                        P.Name, 
                                                                                        P.Code, 
                                                                                        P.PLU, 
                                                                                        P.Price, 
                                                                                        P.MeasurementUnit, 
                                                                                        P.IsPriceChangeAllowed, 
                                                                                        P.IsService, 
                                                                                        P.IsUsingDefaultQuantity, 
                                                                                        P.IsTaxInclusivePrice, 
                                                                                        Tax.Id, 
                                                                                        Tax.Name, 
                                                                                        Tax.Rate, 
                                                                                        Tax.Code,
                                                                                        Tax.IsFixed,
                                                                                        Tax.IstaxOnTotal,
                                                                                        P.Cost,
                                                                                        I.Bundle,
                                                                                        I.Comment,
                                                                                        C.Id,
                                                                                        C.Name,
                                                                                        C.IsTaxExempt,
                                                                                        I.DiscountAppliedType
                                                                                FROM    PosOrder AS O
                                                                                        INNER JOIN PosOrderitem I ON I.PosOrderId = O.Id
                                                                                        INNER JOIN Product AS P ON P.Id = I.ProductId
                                                                                        LEFT JOIN ProductTax AS PT ON P.Id = PT.ProductId
                                                                                        LEFT JOIN Tax ON Tax.Id = PT.TaxId 
                                                                                        LEFT JOIN Customer C ON C.Id = O.CustomerId
                                                                            WHERE O.UserID=@UserId AND O.Number=@OrderNumber";

        /// <summary>
        /// Returns one row per order with its stored Total, its user and its optional customer.
        /// Orders whose UserId matches no User row are left out by the INNER JOIN.
        /// </summary>
        private static readonly string SELECT_ALL_ORDER_TOTALS = "SELECT O.Number, O.Total, U.Id, U.FirstName, U.LastName, C.Id, C.Name FROM PosOrder O INNER JOIN [User] AS U ON U.Id = O.UserId LEFT JOIN Customer AS C ON C.Id = O.CustomerId";
        private static readonly string SELECT_ORDER_TOTALS_BY_USER_ID = SELECT_ALL_ORDER_TOTALS + " WHERE O.UserID=@UserId";

        /// <summary>
        /// Transfer uses this to find out whether the target order is already stored.
        /// </summary>
        private static readonly string SELECT_ORDER_ID = "SELECT Id FROM PosOrder WHERE Number=@OrderNumber AND UserID=@UserId";

        /// <summary>
        /// Sums Total over all of a user's orders, giving one row per user. The user filter in
        /// SELECT_USER_ORDER_TOTAL has to sit between this fragment and the GROUP BY, because WHERE
        /// must come before GROUP BY.
        /// </summary>
        private static readonly string _ORDER_TOTAL_COLUMNS = "SELECT U.Id, U.FirstName, U.LastName, SUM(O.Total) FROM PosOrder AS O INNER JOIN [User] AS U ON U.Id = O.UserId";
        private static readonly string _ORDER_TOTAL_GROUP_BY = "GROUP BY U.Id, U.FirstName, U.LastName";

        private static readonly string SELECT_ORDER_TOTALS = _ORDER_TOTAL_COLUMNS + " " + _ORDER_TOTAL_GROUP_BY;
        private static readonly string SELECT_USER_ORDER_TOTAL = _ORDER_TOTAL_COLUMNS + " WHERE O.UserID=@UserId " + _ORDER_TOTAL_GROUP_BY;

        private static readonly string DELETE_ORDER_BY_NUMBER_AND_USER_ID = "DELETE FROM PosOrder WHERE Number=@OrderNumber AND UserId=@UserId";
        /// <summary>
        /// Removes only the items of the listed rounds and keeps the order row. The subquery finds
        /// the order by its number and user.
        /// </summary>
        private static readonly string DELETE_ORDER_BY_NUMBER_AND_USER_ID_AND_ROUNDS = "DELETE FROM PosOrderItem WHERE PosOrderId =(SELECT Id FROM PosOrder WHERE Number=@OrderNumber AND UserId=@UserId) AND RoundNumber IN (@Rounds)";


        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the generated key as a single value, which SelectValue
        /// reads.
        /// </summary>
        private static readonly string INSERT_ORDER = "INSERT INTO PosOrder (UserId, Number, Discount, DiscountType, Total, CustomerId) OUTPUT INSERTED.[Id] VALUES (@UserId, @Number, @Discount, @DiscountType, @Total, @CustomerId)";
        private static readonly string UPDATE_ORDER = "UPDATE PosOrder SET Discount=@Discount, DiscountType=@DiscountType, Total=@Total, CustomerId=@CustomerId WHERE Id=@Id";

        private static readonly string INSERT_ORDER_ITEM = "INSERT INTO PosOrderItem (PosOrderId, ProductId, RoundNumber, Quantity, Price, Discount, DiscountType, IsFeatured, DateCreated, IsLocked, VoidedBy, Comment, Bundle, DiscountAppliedType) OUTPUT INSERTED.[Id] VALUES (@PosOrderId, @ProductId, @RoundNumber, @Quantity, @Price, @Discount, @DiscountType, @IsFeatured,  @DateCreated, @IsLocked, @VoidedBy, @Comment, @Bundle, @DiscountAppliedType)";
        /// <summary>
        /// Changes only the price, discount, featured flag, comment and bundle. The product,
        /// quantity, round and lock state stay as stored.
        /// </summary>
        private static readonly string UPDATE_ORDER_ITEM = "UPDATE PosOrderItem SET Price=@Price, Discount=@Discount, DiscountType=@DiscountType, IsFeatured=@IsFeatured, Comment=@Comment, Bundle=@Bundle, DiscountAppliedType=@DiscountAppliedType WHERE Id=@Id";

        /// <summary>
        /// Sets the lock flag on every item of the order and leaves the order row unchanged.
        /// </summary>
        private static readonly string LOCK_ORDER = "UPDATE PosOrderItem SET IsLocked=@isLocked WHERE PosOrderId = (SELECT Id FROM PosOrder WHERE UserId=@userId AND Number=@OrderNumber)";

        private static readonly string TRANSFER_ALL_ORDERS = "UPDATE PosOrder SET UserId = @To WHERE UserId = @From";

        /// <summary>
        /// When no rows match, SUM returns NULL and ISNULL turns it into 0, so a product that was
        /// never ordered gives 0. The count covers the stored items of every order.
        /// </summary>
        private static readonly string SELECT_CONFIRMED_ORDER_QTY_BY_PRODUCT_ID = "SELECT ISNULL(SUM(Quantity),0) FROM PosOrderItem WHERE ProductId=@ProductId";

        /// <summary>
        /// Returns a bit, 1 or 0, which is read as a bool.
        /// </summary>
        private static readonly string ORDER_EXISTS_BY_USER_ID = "SELECT CAST(CASE WHEN EXISTS(SELECT 1 FROM PosOrder WHERE UserId=@UserId) THEN 1 ELSE 0 END AS BIT)";

        private static readonly string UPDATE_ORDER_TOTAL = "UPDATE PosOrder SET Total = @Total WHERE Id = @Id";

        /// <summary>
        /// Adds to the stored value instead of replacing it. Transfer uses this to merge into a
        /// target order that already exists.
        /// </summary>
        private static readonly string ADD_TO_ORDER_TOTAL = "UPDATE PosOrder SET Total = Total + @Total WHERE Id = @Id";

        private static readonly string UPDATE_ORDER_DISCOUNT = "UPDATE PosOrder SET DiscountType=@DiscountType, Discount=@Discount WHERE Id=@Id";

        /// <summary>
        /// Changes Number, which is half of the key that the other statements use to find the
        /// order.
        /// </summary>
        private static readonly string UPDATE_ORDER_NAME = "UPDATE PosOrder SET Number=@Number WHERE Id=@Id";

        private static readonly string DELETE_ORDER_ITEM_BY_ID = "DELETE FROM PosOrderItem WHERE Id=@Id";

        private static readonly OrderTotalRowMapper orderTotalRowMapper = new OrderTotalRowMapper();
        private static readonly UserOrderTotalRowMapper userOrderTotalRowMapper = new UserOrderTotalRowMapper();

        /// <summary>
        /// Builds orders from the multi-row result of SELECT_ORDER_BY_NUMBER_AND_USER_ID, where one
        /// order spans several rows.
        /// </summary>
        private static readonly OrderExtractor orderExtractor = new OrderExtractor();

        /// <summary>
        /// Builds the parameters for INSERT_ORDER. The discount type is sent as its int value, and
        /// Customer?.Id stores a NULL CustomerId when the order has no customer.
        /// </summary>
        private static QueryParameter[] GetInsertOrderArguments(Order order)
        {
            return new QueryParameter[]
                {
                new QueryParameter("UserId", order.User.Id),
                new QueryParameter("Number", order.OrderNumber),
                new QueryParameter("Discount", order.Discount.Value),
                new QueryParameter("DiscountType", (int)order.Discount.DiscountType),
                new QueryParameter("Total", order.Total),
                new QueryParameter("CustomerId", order.Customer?.Id)
                };
        }

        /// <summary>
        /// Builds the parameters for one item insert. Save also reuses them for UPDATE_ORDER_ITEM,
        /// whose statement reads only some of them. order.Id must already be set, so the order row
        /// has to be written first. DateCreated comes from the local clock at each call, and
        /// VoidedBy is null when no user voided the item.
        /// </summary>
        private static QueryParameter[] GetInsertArguments(Order order, OrderItem item)
        {
            return new QueryParameter[]
            {
                new QueryParameter("PosOrderId", order.Id),
                new QueryParameter("ProductId", item.Product.Id),
                new QueryParameter("RoundNumber", item.RoundNumber),
                new QueryParameter("Quantity", item.Quantity),
                new QueryParameter("Price", item.Price),
                new QueryParameter("Discount", item.Discount.GetValue()),
                new QueryParameter("DiscountType", (int)item.Discount.DiscountType),
                new QueryParameter("IsLocked", item.IsLocked),
                new QueryParameter("VoidedBy", item.VoidedBy?.Id),
                new QueryParameter("Comment", item.Comment),
                new QueryParameter("IsFeatured", item.IsFeatured),
                new QueryParameter("DateCreated", DateTime.Now),
                new QueryParameter("Bundle", item.Bundle),
                new QueryParameter("DiscountAppliedType", item.DiscountAppliedType)
            };
        }

        /// <summary>
        /// Writes the order and its items in one transaction. A new order (Id null) is inserted and
        /// gets its key, while an existing one has its header updated. Then each new item is
        /// inserted and each changed item is updated; items that are neither are left as stored.
        /// Items come after the header because their PosOrderId is read from order.Id.
        /// </summary>
        public void Save(Order order)
        {
            // The Connector runs the statements, and the separate SqlConnection owns the
            // transaction that each of them joins.
            using (var connector = new Connector())
            using (var connection = new System.Data.SqlClient.SqlConnection(Connector.ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    // Keys given to a new order and new items are cleared again if the save rolls
                    // back, so a retry inserts them anew.
                    var isNewOrder = order.Id == null;
                    // The snapshot is taken before any insert runs, so the catch block knows which
                    // items received Ids during this save.
                    var newItems = order.Where(x => x.IsNew).ToList();

                    try
                    {
                        if (order.Id == null)
                        {
                            // New order
                            order.Id = connector.SelectValue<int>(INSERT_ORDER, GetInsertOrderArguments(order), null, transaction);
                        }
                        else
                        {
                            // Update order
                            connector.Execute(UPDATE_ORDER, new[] { new QueryParameter("Id", order.Id), new QueryParameter("Discount", order.Discount.Value), new QueryParameter("DiscountType", (int)order.Discount.DiscountType), new QueryParameter("Total", order.Total), new QueryParameter("CustomerId", order.Customer?.Id) }, transaction);
                        }

                        foreach (var item in order)
                        {
                            if (item.IsNew)
                            {
                                // The new key is written back, so a later Save updates this item
                                // instead of inserting it again.
                                item.Id = connector.SelectValue<int>(INSERT_ORDER_ITEM, GetInsertArguments(order, item), null, transaction);
                            }
                            else if (item.HasChanges)
                            {
                                // Reuses the insert arguments and appends the row key that the
                                // UPDATE's WHERE clause needs.
                                var args = GetInsertArguments(order, item).ToList();
                                args.Add(new QueryParameter("id", item.Id));

                                connector.Execute(UPDATE_ORDER_ITEM, args, transaction);
                            }
                        }

                        // Runs only after the header and every item have been written, so a
                        // failure partway leaves nothing committed.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        // A rollback failure is only logged. The exception that is rethrown is
                        // still the one from the save.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex2)
                        {
                            logger.Error("Error occured while trying to rollback transaction", ex2);
                        }

                        if (isNewOrder)
                        {
                            order.Id = null;
                        }

                        newItems.ForEach(x => x.Id = null);

                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Locks or unlocks every item of the order found by number and user, sending the flag as 1
        /// or 0.
        /// </summary>
        public void LockOrder(string orderNumber, User user, bool isLocked = true)
        {
            base.Execute(LOCK_ORDER, new QueryParameter("IsLocked", isLocked ? 1 : 0), new QueryParameter("UserId", user.Id), new QueryParameter("OrderNumber", orderNumber));
        }

        /// <summary>
        /// FirstOrDefault gives null when nothing matches. This includes an order stored without
        /// items, because of the INNER JOIN on items.
        /// </summary>
        public Order GetOrder(string orderNumber, object userId)
        {
            return GetList(SELECT_ORDER_BY_NUMBER_AND_USER_ID, new[] { new QueryParameter("OrderNumber", orderNumber), new QueryParameter("UserId", userId) }, orderExtractor).FirstOrDefault();
        }

        /// <summary>
        /// Gives one total per user, summed over all of that user's stored orders rather than per
        /// order.
        /// </summary>
        public IEnumerable<OrderTotal> GetOpenOrders()
        {
            return GetList(SELECT_ORDER_TOTALS, userOrderTotalRowMapper);
        }

        /// <summary>
        /// Gives one entry per stored order across all users.
        /// </summary>
        public IEnumerable<OrderTotal> GetOrderTotals()
        {
            return GetList(SELECT_ALL_ORDER_TOTALS, orderTotalRowMapper);
        }

        public IEnumerable<OrderTotal> GetOrderTotals(object userId)
        {
            return base.GetList(SELECT_ORDER_TOTALS_BY_USER_ID, QueryParameter.Single("UserId", userId), orderTotalRowMapper);
        }

        /// <summary>
        /// Reads the single summed row for the user.
        /// </summary>
        public OrderTotal GetUserTotal(object userId)
        {
            return base.Get(SELECT_USER_ORDER_TOTAL, QueryParameter.Single("UserId", userId), userOrderTotalRowMapper);
        }

        /// <summary>
        /// Removes the order row found by number and user.
        /// </summary>
        public void DeleteOrder(string orderNumber, object userId)
        {
            base.Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID, new QueryParameter("OrderNumber", orderNumber), new QueryParameter("UserId", userId));
        }

        /// <summary>
        /// Removes only the items of the given rounds. The order row and its stored Total are left
        /// as they are.
        /// </summary>
        public void DeleteOrder(string orderNumber, object userId, IEnumerable<int> rounds)
        {
            base.Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID_AND_ROUNDS,
                new QueryParameter("OrderNumber", orderNumber),
                new QueryParameter("UserId", userId),
                new QueryParameter("Rounds", rounds));
        }

        /// <summary>
        /// Moves items between two orders in one transaction. The source row is deleted, and then
        /// both orders are written again from their in-memory items, so every item is inserted as a
        /// new row. If the transaction fails it is rolled back and the exception is rethrown. When
        /// neither order has items, only the delete runs.
        /// </summary>
        public void Transfer(Order source, Order target)
        {
            using (var connector = new Connector())
            using (var connection = new System.Data.SqlClient.SqlConnection(Connector.ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // This is true when source and target carry the same Id, which means both
                        // describe one stored row.
                        var existingTarget = source.Id.Equals(target.Id);

                        // Delete old order
                        connector.Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID, new[] { new QueryParameter("OrderNumber", source.OrderNumber), new QueryParameter("UserId", source.User.Id) }, transaction);

                        if (target.Any())
                        {
                            // Only a different target is looked up by number and user. When the
                            // Ids match, the lookup is skipped because that row was just deleted,
                            // so a new row is inserted.
                            var targetRowId = !existingTarget ? connector.SelectValue<object>(SELECT_ORDER_ID, new[] { new QueryParameter("OrderNumber", target.OrderNumber), new QueryParameter("UserId", target.User.Id) }, null, transaction) : null;

                            if (targetRowId == null)
                            {
                                // Insert new order
                                target.Id = connector.SelectValue<int>(INSERT_ORDER, GetInsertOrderArguments(target), null, transaction);
                            }
                            else
                            {
                                // The target keeps its stored row, and target.Total is added to
                                // the stored Total. For example, a stored 100 plus a target.Total
                                // of 20 gives 120.
                                target.Id = targetRowId;
                                connector.Execute(ADD_TO_ORDER_TOTAL, new[] { new QueryParameter("Id", targetRowId), new QueryParameter("Total", target.Total) }, transaction);
                            }

                            // Insert target items
                            foreach (var item in target)
                            {
                                // Each target item is inserted as a new row. The returned key is
                                // not put on the item.
                                connector.SelectValue<int>(INSERT_ORDER_ITEM, GetInsertArguments(target, item), null, transaction);
                            }
                        }

                        // Insert source items
                        if (source.Any())
                        {
                            // With a different target, the source is inserted again as its own
                            // order with its own Total. With the same Id, its items go into the
                            // row just inserted for the target.
                            if (!existingTarget)
                            {
                                source.Id = connector.SelectValue<int>(INSERT_ORDER, GetInsertOrderArguments(source), null, transaction);
                            }
                            else
                            {
                                source.Id = target.Id;
                            }

                            foreach (var item in source)
                            {
                                connector.SelectValue<int>(INSERT_ORDER_ITEM, GetInsertArguments(source, item), null, transaction);
                            }

                            // In the same-Id case the row was inserted with only target.Total, so
                            // it is overwritten with the sum. For example, a source of 30 and a
                            // target of 20 store 50.
                            if (existingTarget)
                            {
                                // Update existing target order totals
                                connector.Execute(UPDATE_ORDER_TOTAL, new[] { new QueryParameter("Id", source.Id), new QueryParameter("Total", source.Total + target.Total) }, transaction);
                            }
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error transferring items.", ex);

                        transaction.Rollback();

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reassigns every order of one user to another in a single statement.
        /// </summary>
        public void TransferAll(User from, User to)
        {
            base.Execute(TRANSFER_ALL_ORDERS, new QueryParameter("From", from.Id), new QueryParameter("To", to.Id));
        }

        public decimal GetOrderedQuantity(object productId)
        {
            // The ISNULL in the query keeps the scalar from being null, and Convert.ToDecimal
            // turns it into a decimal.
            return System.Convert.ToDecimal(base.Get<object>(SELECT_CONFIRMED_ORDER_QTY_BY_PRODUCT_ID, QueryParameter.Single("ProductId", productId)));
        }

        public bool HasOpenOrders(User user)
        {
            // True when the user has at least one stored order.
            return base.Get<bool>(ORDER_EXISTS_BY_USER_ID, QueryParameter.Single("UserId", user.Id));
        }

        public void DeleteItem(object id)
        {
            // Deletes one item by its row key. The order's stored Total is not changed here.
            base.Execute(DELETE_ORDER_ITEM_BY_ID, QueryParameter.Single("Id", id));
        }

        public void UpdateOrderTotal(Order order)
        {
            // Overwrites the stored total with order.Total, so order.Id must already be set.
            base.Execute(UPDATE_ORDER_TOTAL, new QueryParameter("Id", order.Id), new QueryParameter("Total", order.Total));
        }

        public void UpdateOrderDiscount(object id, Discount discount)
        {
            base.Execute(UPDATE_ORDER_DISCOUNT, new QueryParameter("Id", id), new QueryParameter("DiscountType", (int)discount.DiscountType), new QueryParameter("Discount", discount.Value));
        }

        public void ChangeOrderName(Order order, string newName)
        {
            // After this, lookups by the old number no longer find the order.
            base.Execute(UPDATE_ORDER_NAME, new QueryParameter("Id", order.Id), new QueryParameter("Number", newName));
        }
    }
}
