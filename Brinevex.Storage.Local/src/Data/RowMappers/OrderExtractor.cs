/*
 * Builds a single Order from a joined result set where every row repeats the order header and
 * carries one order item plus at most one of that item's taxes. The header and customer are read
 * from the first row only. Each distinct item id after that becomes an OrderItem, and every row,
 * new item or not, passes its tax columns to AddProductTax. Discounts on the order and its items
 * take their apply rule from ApplicationData.Instance rather than from the row.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class OrderExtractor : IDataExtractor<Order>
    {
        public IEnumerable<Order> Extract(IDataReader reader)
        {
            var items = new Dictionary<object, OrderItem>();

            // Stays null until the first row; with an empty reader it is still null when returned,
            // giving a list with one null entry.
            Order order = null;

            while (reader.Read())
            {
                if (order == null)
                {
                    order = new Order
                    {
                        Id = reader.GetValue(0),
                        OrderNumber = reader.GetNullableString(1),
                        User = new User
                        {
                            Id = reader.GetValue(2)
                        },
                        Discount = new Discount(reader.GetDecimal(3), (DiscountType)reader.GetInt32(4),
                            ApplicationData.Instance.DiscountApplyRule),
                        Customer = reader.IsDBNull(34) ? null : new Customer
                        {
                            Id = reader.GetValue(34),
                            Name = reader.GetNullableString(35),
                            IsTaxExempt = reader.GetBoolean(36)
                        }
                    };

                    // Tax exemption is applied only when a customer exists and its flag is true; a
                    // null customer leaves it false.
                    order.IsTaxExemptionApplied = order.Customer?.IsTaxExempt == true;
                }

                var orderItemId = reader.GetValue(5);

                // Several rows share one item id when the item has several taxes; only the first
                // of them builds the item.
                if (!items.ContainsKey(orderItemId))
                {
                    // Each item copies the order number and user id from the header built on the
                    // first row.
                    var item = new OrderItem
                    {
                        OrderNumber = order.OrderNumber,
                        UserId = order.User.Id,
                        Id = orderItemId,
                        RoundNumber = reader.GetInt32(6),
                        Quantity = reader.GetDecimal(7),                       
                        Price = reader.GetDecimal(8),
                        IsLocked = reader.GetBoolean(9),
                        Discount = new Discount(reader.GetDecimal(10), (DiscountType)reader.GetInt32(11),
                            ApplicationData.Instance.DiscountApplyRule),
                        IsFeatured = reader.GetBoolean(12),
                        DateCreated = reader.GetDateTime(13),
                        Product = new Product
                        {
                            Id = reader.GetValue(14),
                            Group = reader.IsDBNull(15) ? null : new ProductGroup { Id = reader.GetValue(15) },
                            Name = reader.GetString(16),
                            Code = reader.GetNullableString(17),
                            PLU = reader.GetInt32(18),
                            Price = reader.GetDecimal(19),
                            MeasurementUnit = reader.IsDBNull(20) ? null : new MeasurementUnit { Name = reader.GetString(20) },
                            IsPriceChangeAllowed = reader.GetBoolean(21),
                            IsService = reader.GetBoolean(22),
                            IsUsingDefaultQuantity = reader.GetBoolean(23),
                            IsTaxInclusivePrice = reader.GetBoolean(24),
                            Cost = reader.GetDecimal(31)
                        },
                        Bundle = reader.GetNullableString(32),
                        Comment = reader.GetNullableString(33),
                        DiscountAppliedType = (DiscountAppliedType)reader.GetInt32(37),
                    };

                    items.Add(orderItemId, item);

                    order.Add(item);

                    // Taxes go onto the item itself only when the customer is not tax exempt; with
                    // no customer, null != true is true, so the taxes are added.
                    AddProductTax(reader, items, orderItemId, order.Customer?.IsTaxExempt != true);

                    // One item with a customer discount is enough to mark the whole order as
                    // having a customer discount.
                    if (item.DiscountAppliedType == DiscountAppliedType.CustomerDiscount) order.IsCustomerDiscountSet = true;
                }
                else
                {
                    // A repeated item row carries another of that item's taxes.
                    AddProductTax(reader, items, orderItemId, order.Customer?.IsTaxExempt != true);
                }
            }

            return new List<Order> { order };
        }

        /// <summary>
        /// Reads the tax in columns 25 to 30 when column 25 is not null, and adds the same Tax
        /// instance to the product's taxes and, when addTaxesToOrderItem is true, to the item's
        /// taxes as well.
        /// </summary>
        private static void AddProductTax(IDataReader reader, Dictionary<object, OrderItem> idToOrderItemDictionary, object orderItemId, bool addTaxesToOrderItem)
        {
            if (!reader.IsDBNull(25))
            {
                var productTax = new Tax
                {
                    Id = reader.GetValue(25),
                    Name = reader.GetString(26),
                    Rate = reader.GetDecimal(27),
                    Code = reader.GetNullableString(28),
                    IsFixed = reader.GetBoolean(29),
                    IsTaxOnTotal = reader.GetBoolean(30)
                };

                idToOrderItemDictionary[orderItemId].Product.Taxes.Add(productTax);

                if (addTaxesToOrderItem) idToOrderItemDictionary[orderItemId].Taxes.Add(productTax);
            }
        }
    }
}
