/*
 * Stores point-of-sale orders and their line items in a local SQLite file and reads them back as
 * whole orders or as per-order and per-user totals. Single statements go through the
 * DataRepository base helpers (Execute, Get, GetList). Save and Transfer each open their own
 * Connector, connection and transaction, so the order row and its item rows commit or roll back
 * together. Most lookups key an order by its Number plus UserId, while the update helpers address
 * it by row Id. Save writes the new ids back into the Order and its items, and clears the ids it
 * assigned if the save fails.
 */
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;

namespace Brinevex.Storage.Local.Data
{
    public class OrderRepository : DataRepository<Order>
    {
        /// <summary>
        /// The logger is keyed by the declaring type, OrderRepository.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Inner joins mean an order with no item rows returns nothing. The LEFT JOIN on ProductTax
        /// repeats an item's row once for each tax on its product. Several columns share a name
        /// (Id, Name, Code, Price, Discount, DiscountType), so they can only be told apart by their
        /// position in the result.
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
                                                                                WHERE   O.Number=:OrderNumber AND O.UserID=:UserId";

        /// <summary>
        /// The LEFT JOIN keeps orders without a customer, which come back with a null CustomerId
        /// and CustomerName. The trailing space lets a WHERE clause be appended directly.
        /// </summary>
        private static readonly string SELECT_ALL_ORDER_TOTALS = @"SELECT O.Number, O.Total, U.Id, U.FirstName, U.LastName, C.Id AS CustomerId, C.Name AS CustomerName FROM PosOrder O INNER JOIN User AS U ON U.Id = O.UserId LEFT JOIN Customer C ON O.CustomerId = C.Id ";
        private static readonly string SELECT_ORDER_TOTALS_BY_USER_ID = SELECT_ALL_ORDER_TOTALS + " WHERE O.UserID=:UserId";
        private static readonly string SELECT_ORDER_ID = "SELECT Id FROM PosOrder WHERE Number=:OrderNumber AND UserID=:UserId";

        /// <summary>
        /// Produces one summed Total row per user who has orders; the GROUP BY is appended
        /// separately so a WHERE clause can go between the two parts.
        /// </summary>
        private static readonly string _ORDER_TOTAL_COLUMNS = "SELECT U.Id, U.FirstName, U.LastName, SUM(O.Total) FROM PosOrder AS O INNER JOIN User AS U ON U.Id = O.UserId";
        private static readonly string _ORDER_TOTAL_GROUP_BY = "GROUP BY U.Id, U.FirstName, U.LastName";

        private static readonly string SELECT_ORDER_TOTALS = _ORDER_TOTAL_COLUMNS + " " + _ORDER_TOTAL_GROUP_BY;
        /// <summary>
        /// The WHERE sits before the GROUP BY, so a user with no orders yields no row at all rather
        /// than a zero total.
        /// </summary>
        private static readonly string SELECT_USER_ORDER_TOTAL = _ORDER_TOTAL_COLUMNS + " WHERE UserID=:UserId " + _ORDER_TOTAL_GROUP_BY;

        private static readonly string DELETE_ORDER_BY_NUMBER_AND_USER_ID = "DELETE FROM PosOrder WHERE Number=:OrderNumber AND UserId=:UserId";

        /// <summary>
        /// Removes only the item rows in the given rounds; the PosOrder row and its stored Total
        /// are left as they were.
        /// </summary>
        private static readonly string DELETE_ORDER_BY_NUMBER_AND_USER_ID_AND_ROUNDS = "DELETE FROM PosOrderItem WHERE PosOrderId =(SELECT Id FROM PosOrder WHERE Number=:OrderNumber AND UserId=:UserId) AND RoundNumber IN (:Rounds)";

        private static readonly string INSERT_ORDER = "INSERT INTO PosOrder (UserId, Number, Discount, DiscountType, Total, CustomerId) VALUES (:UserId, :Number, :Discount, :DiscountType, :Total, :CustomerId)";
        private static readonly string UPDATE_ORDER = "UPDATE PosOrder SET Discount=:Discount, DiscountType=:DiscountType, Total=:Total, CustomerId=:CustomerId WHERE Id=:Id";
        private static readonly string INSERT_ORDER_ITEM = "INSERT INTO PosOrderItem (PosOrderId, ProductId, RoundNumber, Quantity, Price, Discount, DiscountType, IsFeatured, DateCreated, IsLocked, VoidedBy, Comment, Bundle, DiscountAppliedType) VALUES (:PosOrderId, :ProductId, :RoundNumber, :Quantity, :Price, :Discount, :DiscountType, :IsFeatured,  :DateCreated, :IsLocked, :VoidedBy, :Comment, :Bundle, :DiscountAppliedType)";
        // UPDATE_ORDER_ITEM leaves the quantity as it is; a changed quantity is stored with this one.
        private static readonly string UPDATE_ORDER_ITEM_QUANTITY = "UPDATE PosOrderItem SET Quantity=:Quantity WHERE Id=:Id";
        /// <summary>
        /// Also leaves ProductId, RoundNumber, IsLocked, VoidedBy and DateCreated untouched, so
        /// those keep the values they had at insert.
        /// </summary>
        private static readonly string UPDATE_ORDER_ITEM = "UPDATE PosOrderItem SET Price=:Price, Discount=:Discount, DiscountType=:DiscountType, IsFeatured=:IsFeatured, Comment=:Comment, Bundle=:Bundle, DiscountAppliedType=:DiscountAppliedType WHERE Id=:Id";

        /// <summary>
        /// Sets the flag on every item row of the order, not on the order row itself.
        /// </summary>
        private static readonly string LOCK_ORDER = "UPDATE PosOrderItem SET IsLocked=:isLocked WHERE PosOrderId = (SELECT Id FROM PosOrder WHERE UserId=:userId AND Number=:OrderNumber)";

        /// <summary>
        /// Moves every order of one user to another in a single statement.
        /// </summary>
        private static readonly string TRANSFER_ALL_ORDERS = "UPDATE PosOrder SET UserId = @To WHERE UserId = @From";

        /// <summary>
        /// IFNULL turns the NULL sum of a product with no item rows into 0. The sum runs over the
        /// items of all orders and all users.
        /// </summary>
        private static readonly string SELECT_CONFIRMED_ORDER_QTY_BY_PRODUCT_ID = "SELECT IFNULL(SUM(Quantity),0) FROM PosOrderItem WHERE ProductId=:ProductId";

        /// <summary>
        /// EXISTS yields the integer 1 or 0, which HasOpenOrders compares as a long.
        /// </summary>
        private static readonly string ORDER_EXISTS_BY_USER_ID = "SELECT EXISTS(SELECT 1 FROM PosOrder WHERE UserID=:UserId)";

        private static readonly string UPDATE_ORDER_TOTAL = "UPDATE PosOrder SET Total = :Total WHERE Id = :Id";
        /// <summary>
        /// Adds to the stored total instead of replacing it; Transfer uses this when the target
        /// order already exists.
        /// </summary>
        private static readonly string ADD_TO_ORDER_TOTAL = "UPDATE PosOrder SET Total = Total + :Total WHERE Id = :Id";
        private static readonly string UPDATE_ORDER_DISCOUNT = "UPDATE PosOrder SET DiscountType = :DiscountType, Discount=:Discount WHERE Id = :Id";

        private static readonly string DELETE_ORDER_ITEM_BY_ID = "DELETE FROM PosOrderItem WHERE Id=:Id";

        private static readonly string UPDATE_ORDER_NAME = "UPDATE PosOrder SET Number=:Number WHERE Id=:Id";

        private static readonly OrderTotalRowMapper orderTotalRowMapper = new OrderTotalRowMapper();
        private static readonly UserOrderTotalRowMapper userOrderTotalRowMapper = new UserOrderTotalRowMapper();
        private static readonly OrderExtractor orderExtractor = new OrderExtractor();

        /// <summary>
        /// order.User and order.Discount must be non-null. A null Customer stores a null
        /// CustomerId.
        /// </summary>
        private static SQLiteQueryParameter[] GetInsertOrderArguments(Order order)
        {
            return new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("UserId", order.User.Id),
                new SQLiteQueryParameter("Number", order.OrderNumber),
                new SQLiteQueryParameter("Discount", order.Discount.Value),
                new SQLiteQueryParameter("DiscountType", order.Discount.DiscountType),
                new SQLiteQueryParameter("Total", order.Total),
                new SQLiteQueryParameter("CustomerId", order.Customer?.Id)
            };
        }

        /// <summary>
        /// The same arguments serve item inserts and, with an Id added, item updates. DateCreated
        /// is stamped with the current local time on every call, and a null VoidedBy stores a null.
        /// </summary>
        private static SQLiteQueryParameter[] GetInsertArguments(Order order, OrderItem item)
        {
            return new SQLiteQueryParameter[]{
                new SQLiteQueryParameter("PosOrderId", order.Id),
                new SQLiteQueryParameter("ProductId", item.Product.Id),
                new SQLiteQueryParameter("RoundNumber", item.RoundNumber),
                new SQLiteQueryParameter("Quantity", item.Quantity),
                new SQLiteQueryParameter("Price", item.Price),
                new SQLiteQueryParameter("Discount", item.Discount.GetValue()),
                new SQLiteQueryParameter("DiscountType", item.Discount.DiscountType),
                new SQLiteQueryParameter("IsLocked", item.IsLocked),
                new SQLiteQueryParameter("VoidedBy", item.VoidedBy?.Id),
                new SQLiteQueryParameter("Comment", item.Comment),
                new SQLiteQueryParameter("IsFeatured", item.IsFeatured),
                new SQLiteQueryParameter("DateCreated", DateTime.Now),
                new SQLiteQueryParameter("Bundle", item.Bundle),
                new SQLiteQueryParameter("DiscountAppliedType", item.DiscountAppliedType)
            };
        }

        /// <summary>
        /// Writes the order row first, because item inserts need order.Id as their PosOrderId.
        /// Items that are neither new nor changed are skipped. Save never deletes item rows; that
        /// is done by DeleteItem or by the round-based DeleteOrder.
        /// </summary>
        public void Save(Order order)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var transaction = (SQLiteTransaction)connection.BeginTransaction())
                    {
                        // Captured before the insert assigns an Id, so the catch block knows
                        // whether to clear it.
                        var isNewOrder = order.Id == null;
                        var insertedItems = new List<OrderItem>();

                        try
                        {
                            // Receives each new row id; it is reused for the order insert and for
                            // every item insert.
                            long id = 0;

                            if (order.Id == null)
                            {
                                connector.Execute(INSERT_ORDER, GetInsertOrderArguments(order), connection, out id);

                                order.Id = id;
                            }
                            else
                            {
                                connector.Execute(UPDATE_ORDER, new SQLiteQueryParameter[]{
                                    new SQLiteQueryParameter("Id", order.Id),
                                    new SQLiteQueryParameter("Discount", order.Discount.Value),
                                    new SQLiteQueryParameter("DiscountType", order.Discount.DiscountType),
                                    new SQLiteQueryParameter("Total", order.Total),
                                    new SQLiteQueryParameter("CustomerId", order.Customer?.Id)
                                }, connection);
                            }

                            // Iterates the order's items through the Order's own enumerator.
                            foreach (var item in order)
                            {
                                if (item.IsNew)
                                {
                                    // Each new item gets its row id back and is remembered, so a
                                    // failed save can clear that id.
                                    connector.Execute(INSERT_ORDER_ITEM, GetInsertArguments(order, item), connection, out id);

                                    item.Id = id;
                                    insertedItems.Add(item);
                                }
                                else if (item.HasChanges)
                                {
                                    // Takes the insert arguments and adds the row id that the
                                    // update needs.
                                    var args = GetInsertArguments(order, item).ToList();
                                    args.Add(new SQLiteQueryParameter("id", item.Id));

                                    connector.Execute(UPDATE_ORDER_ITEM, args, connection);
                                    // Quantity is written in its own statement because
                                    // UPDATE_ORDER_ITEM does not set it.
                                    connector.Execute(UPDATE_ORDER_ITEM_QUANTITY, new[] { new SQLiteQueryParameter("Quantity", item.Quantity), new SQLiteQueryParameter("Id", item.Id) }, connection);
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            try
                            {
                                // A rollback failure is only logged, so the original exception is
                                // still the one rethrown.
                                transaction.Rollback();
                            }
                            catch (Exception ex2)
                            {
                                logger.Error("Error occured while trying to rollback transaction", ex2);
                            }

                            // Rethrown so the caller sees the save failed; the ids assigned by
                            // this save are cleared, so a retry inserts those rows again.
                            if (isNewOrder)
                            {
                                order.Id = null;
                            }

                            foreach (var item in insertedItems)
                            {
                                item.Id = null;
                            }

                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The flag is bound as 1 or 0. It is applied to every item of the order found by number
        /// and user.
        /// </summary>
        public void LockOrder(string orderNumber, User user, bool isLocked = true)
        {
            Execute(LOCK_ORDER, new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("IsLocked", isLocked ? 1 : 0),
                new SQLiteQueryParameter("UserId", user.Id),
                new SQLiteQueryParameter("OrderNumber", orderNumber)
            });
        }

        /// <summary>
        /// Returns null when no rows match, which includes an existing order that has no items
        /// because of the inner joins in the query.
        /// </summary>
        public Order GetOrder(string orderNumber, object userId)
        {
            return GetList(SELECT_ORDER_BY_NUMBER_AND_USER_ID,
                    new SQLiteQueryParameter[]{
                        new SQLiteQueryParameter("OrderNumber", orderNumber),
                        new SQLiteQueryParameter("UserId", userId)},
                    orderExtractor).FirstOrDefault();
        }

        /// <summary>
        /// One row per user with the sum of that user's order totals.
        /// </summary>
        public IEnumerable<OrderTotal> GetOpenOrders()
        {
            return GetList(SELECT_ORDER_TOTALS, userOrderTotalRowMapper);
        }

        /// <summary>
        /// One row per order across all users, with the user and, if set, the customer.
        /// </summary>
        public IEnumerable<OrderTotal> GetOrderTotals()
        {
            return GetList(SELECT_ALL_ORDER_TOTALS, orderTotalRowMapper);
        }

        public IEnumerable<OrderTotal> GetOrderTotals(object userId)
        {
            return GetList<OrderTotal>(SELECT_ORDER_TOTALS_BY_USER_ID, SQLiteQueryParameter.Single("UserId", userId), orderTotalRowMapper);
        }

        public OrderTotal GetUserTotal(object userId)
        {
            return Get<OrderTotal>(SELECT_USER_ORDER_TOTAL, SQLiteQueryParameter.Single("UserId", userId), userOrderTotalRowMapper);
        }

        /// <summary>
        /// Deletes the PosOrder row found by number and user.
        /// </summary>
        public void DeleteOrder(string orderNumber, object userId)
        {
            Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID, new SQLiteQueryParameter[]{
                    new SQLiteQueryParameter("OrderNumber", orderNumber),
                    new SQLiteQueryParameter("UserId", userId)});
        }

        public void DeleteOrder(string orderNumber, object userId, IEnumerable<int> rounds)
        {
            Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID_AND_ROUNDS, new SQLiteQueryParameter[]{
                    new SQLiteQueryParameter("OrderNumber", orderNumber),
                    new SQLiteQueryParameter("UserId", userId),
                    new SQLiteQueryParameter("Rounds", rounds)});
        }

        /// <summary>
        /// Deletes the source order row, then writes target and source back as fresh rows. Every
        /// item is inserted as a new row, and the new item ids are not written back to the items.
        /// When source and target share an Id, the target's lookup is skipped, so the target is
        /// re-inserted as a new order. The source items then join that new order, and its Total
        /// becomes the sum of both. For example, source total 20 and target total 30 give 50. Any
        /// failure rolls back the whole transfer.
        /// </summary>
        public void Transfer(Order source, Order target)
        {
            using (var connector = new Connector(DataFile))
            {
                using (var connection = connector.GetConnection())
                {
                    connection.Open();

                    using (var transaction = (SQLiteTransaction)connection.BeginTransaction())
                    {
                        try
                        {
                            long id = 0;
                            var isSameTransfer = source.Id.Equals(target.Id);

                            connector.Execute(DELETE_ORDER_BY_NUMBER_AND_USER_ID, new SQLiteQueryParameter[]{
                                new SQLiteQueryParameter("OrderNumber", source.OrderNumber),
                                new SQLiteQueryParameter("UserId", source.User.Id),
                            }, connection);

                            // A target with no items gets no order row of its own.
                            if (target.Any())
                            {
                                object targetId;

                                // For a different target, an existing order is looked up by number
                                // and user. A null result means a new row is inserted with the
                                // target's total.
                                targetId = isSameTransfer ? null :

                                                      connector.SelectValue<object>(SELECT_ORDER_ID,
                                                    new SQLiteQueryParameter[]{
                                                            new SQLiteQueryParameter("OrderNumber", target.OrderNumber),
                                                            new SQLiteQueryParameter("UserId", target.User.Id),
                                                    });


                                if (targetId == null)
                                {
                                    connector.Execute(INSERT_ORDER, GetInsertOrderArguments(target), connection, out id);

                                    target.Id = id;
                                }
                                else
                                {
                                    // The target order already exists, so the moved amount is
                                    // added to its stored total.
                                    target.Id = targetId;

                                    connector.Execute(ADD_TO_ORDER_TOTAL, new SQLiteQueryParameter[]{
                                        new SQLiteQueryParameter("Id", target.Id),
                                        new SQLiteQueryParameter("Total", target.Total)
                                        }, connection);
                                }

                                foreach (var item in target)
                                {
                                    connector.Execute(INSERT_ORDER_ITEM, GetInsertArguments(target, item), connection, out id);
                                }
                            }

                            if (source.Any())
                            {
                                // A source that still has items after a transfer to another order
                                // is stored as a new order row under its own number and user.
                                if (!isSameTransfer)
                                {
                                    connector.Execute(INSERT_ORDER, GetInsertOrderArguments(source), connection, out id);

                                    source.Id = id;
                                }
                                else
                                {
                                    source.Id = target.Id;
                                }

                                foreach (var item in source)
                                {

                                    connector.Execute(INSERT_ORDER_ITEM, GetInsertArguments(source, item), connection, out id);
                                }

                                // The target insert above stored only the target's total, so the
                                // combined total is set here.
                                if (isSameTransfer)
                                {
                                    connector.Execute(UPDATE_ORDER_TOTAL, new SQLiteQueryParameter[]{
                                        new SQLiteQueryParameter("Id", source.Id),
                                        new SQLiteQueryParameter("Total", source.Total + target.Total)
                                        }, connection);
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Error transferring items.", ex);

                            transaction.Rollback();

                            // rethrow same exception
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves every order of one user to another without touching their items.
        /// </summary>
        public void TransferAll(User from, User to)
        {
            Execute(TRANSFER_ALL_ORDERS, new SQLiteQueryParameter[]{
                    new SQLiteQueryParameter("From", from.Id),
                    new SQLiteQueryParameter("To", to.Id),
                });
        }

        /// <summary>
        /// The IFNULL in the query makes this 0 for a product that is on no order.
        /// </summary>
        public decimal GetOrderedQuantity(object productId)
        {
            return Convert.ToDecimal(
                    Get<object>(SELECT_CONFIRMED_ORDER_QTY_BY_PRODUCT_ID,
                            SQLiteQueryParameter.Single("ProductId", productId)));
        }

        /// <summary>
        /// True when at least one order row exists for the user.
        /// </summary>
        public bool HasOpenOrders(User user)
        {
            return Get<long>(ORDER_EXISTS_BY_USER_ID, SQLiteQueryParameter.Single("UserId", user.Id)) == 1;
        }

        /// <summary>
        /// Removes one item row by id; the order's stored Total is not recalculated.
        /// </summary>
        public void DeleteItem(object id)
        {
            Execute(DELETE_ORDER_ITEM_BY_ID, SQLiteQueryParameter.Single("Id", id));
        }

        /// <summary>
        /// Overwrites the stored total with order.Total; the order must already have an Id.
        /// </summary>
        public void UpdateOrderTotal(Order order)
        {
            Execute(UPDATE_ORDER_TOTAL, new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("Id", order.Id),
                new SQLiteQueryParameter("Total", order.Total)
            });
        }

        /// <summary>
        /// Changes only the discount columns; the stored Total is not recalculated.
        /// </summary>
        public void UpdateOrderDiscount(object id, Discount discount)
        {
            Execute(UPDATE_ORDER_DISCOUNT, new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("Id", id),
                new SQLiteQueryParameter("DiscountType", discount.DiscountType),
                new SQLiteQueryParameter("Discount", discount.Value)
            });
        }

        /// <summary>
        /// Number is the key that other lookups use together with the user, so the order is
        /// afterwards found under newName. No check is made here for another order already using
        /// that name.
        /// </summary>
        public void ChangeOrderName(Order order, string newName)
        {
            Execute(UPDATE_ORDER_NAME, new SQLiteQueryParameter[]
           {
                new SQLiteQueryParameter("Id", order.Id),
                new SQLiteQueryParameter("Number", newName)
           });
        }
    }
}
