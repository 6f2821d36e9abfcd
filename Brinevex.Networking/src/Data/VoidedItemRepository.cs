/*
 * Records voided order items in PosVoid and maintains the ranked list of void reasons in
 * VoidReason. SaveVoidedItem flattens an order item plus its order into one insert row. Save walks
 * a reason list, updating the rank of stored reasons and inserting new ones with their generated
 * Id written back onto the object. The readers return reasons by rank.
 */
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Persistence;
using System;
using System.Collections.Generic;

namespace Brinevex.Networking.Data
{
    internal class VoidedItemRepository : Repository, IVoidedItemsRepository
    {
        private static readonly string INSERT_VOIDED_ITEM = @"INSERT INTO PosVoid ( 
                        OrderNumber, 
                        UserId, 
                        CashRegisterId, 
                        UserName, 
                        ProductId, 
                        ProductName, 
                        RoundNumber, 
                        Quantity, 
                        Price, 
                        Discount, 
                        DiscountType, 
                        Total, 
                        IsConfirmed, 
                        Reason, 
                        VoidedBy, 
                        VoidedByName, 
                        Bundle, 
                        DateCreated, 
                        DateVoided 
                    ) 
                    VALUES (@OrderNumber, 
                            @UserId, 
                            @CashRegisterId, 
                            @UserName, 
                            @ProductId, 
                            @ProductName, 
                            @RoundNumber, 
                            @Quantity, 
                            @Price, 
                            @Discount, 
                            @DiscountType, 
                            @Total, 
                            @IsConfirmed, 
                            @VoidReason, 
                            @VoidedBy, 
                            @VoidedByName, 
                            @Bundle, 
                            @DateCreated, 
                            @DateVoided)";

        private static readonly string SELECT_VOIDED_REASONS = "SELECT Id, Name, Rank, DateCreated FROM VoidReason ORDER BY Rank";

        /// <summary>
        /// Uses the same Rank ordering as the full select, so names come back in the same sequence
        /// as GetVoidReasons.
        /// </summary>
        private static readonly string SELECT_VOIDED_REASONS_NAMES = "SELECT Name FROM VoidReason ORDER BY Rank";

        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the new row's identity as a one-row result, which Save
        /// reads with Get&lt;int&gt;.
        /// </summary>
        private static readonly string INSERT_VOID_REASON = "INSERT INTO VoidReason (Name, Rank, DateCreated) OUTPUT INSERTED.[Id] VALUES (@Name, @Rank, @DateCreated)";

        /// <summary>
        /// Only Rank is written; a changed Name or DateCreated on an existing reason is not saved.
        /// </summary>
        private static readonly string UPDATE_VOID_REASON = "UPDATE VoidReason SET Rank=@Rank WHERE Id=@Id";

        private static readonly string DELETE_VOID_REASON = "DELETE FROM VoidReason WHERE Id=@Id";

        private static readonly VoidReasonRowMapper voidReasonRowMapper = new VoidReasonRowMapper();

        public void Delete(object id)
        {
            Execute(DELETE_VOID_REASON, QueryParameter.Single("Id", id));
        }

        public IEnumerable<VoidReason> GetVoidReasons()
        {
            return GetList(SELECT_VOIDED_REASONS, voidReasonRowMapper);
        }

        public IEnumerable<string> GetVoidReasonsNames()
        {
            return GetList<string>(SELECT_VOIDED_REASONS_NAMES);
        }

        /// <summary>
        /// A null Id marks a reason as new. Each item is its own statement, run in list order; an
        /// empty list does nothing, and reasons absent from the list stay in the table until Delete
        /// removes them.
        /// </summary>
        public void Save(List<VoidReason> reasons)
        {
            foreach (var item in reasons)
            {
                if (item.Id != null)
                {
                    // Update
                    Execute(UPDATE_VOID_REASON,
                        new QueryParameter("Rank", item.Rank),
                        new QueryParameter("Id", item.Id));
                }
                else
                {
                    // Insert
                    var id = Get<int>(INSERT_VOID_REASON,
                        new QueryParameter("Name", item.Name),
                        new QueryParameter("Rank", item.Rank),
                        new QueryParameter("DateCreated", item.DateCreated));

                    // Writing the Id back means saving the same list again updates these rows
                    // instead of inserting them a second time.
                    item.Id = id;
                }
            }
        }

        public void SaveVoidedItem(OrderItem item, Order order)
        {
            var query = INSERT_VOIDED_ITEM;
            // Quantity and Total are stored as absolute values, so a line with quantity -2 and
            // total -10.00 is saved as 2 and 10.00. VoidedBy and CashRegister may be null and then
            // bind null, whereas order.User, item.Product and item.Discount are dereferenced
            // directly and must be set. DiscountType is stored as its integer enum value, and an
            // unset DateVoided becomes the current local time.
            var parameters = new[] {
                new QueryParameter("OrderNumber", order.OrderNumber),
                new QueryParameter("UserId", order.User.Id),
                new QueryParameter("UserName", order.User.FullName),
                new QueryParameter("ProductId", item.Product.Id),
                new QueryParameter("ProductName", item.Product.Name),
                new QueryParameter("RoundNumber", item.RoundNumber),
                new QueryParameter("Quantity", Math.Abs(item.Quantity)),
                new QueryParameter("Price", item.Price),
                new QueryParameter("Discount", item.Discount.Value),
                new QueryParameter("DiscountType", (int)item.Discount.DiscountType),
                new QueryParameter("Total", Math.Abs(item.Total)),
                new QueryParameter("IsConfirmed", item.IsConfirmed),
                new QueryParameter("VoidReason", item.VoidReason),
                new QueryParameter("VoidedBy", item.VoidedBy?.Id),
                new QueryParameter("VoidedByName", item.VoidedBy?.FullName),
                new QueryParameter("Bundle", item.Bundle),
                new QueryParameter("CashRegisterId", order.CashRegister?.Id),
                new QueryParameter("DateCreated", item.DateCreated),
                new QueryParameter("DateVoided", item.DateVoided ?? DateTime.Now)
            };

            Execute(query, parameters);
        }
    }
}
