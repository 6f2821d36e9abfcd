/*
 * Reads and writes price lists, their per-product items, base product prices and the price list
 * assigned to cash registers and customers, all through SQL text held in static fields. Read
 * methods pass a query and its parameters to GetList or Get together with one of three shared
 * mappers, and single-row writes go through Execute. Insert, Update and the batch
 * UpdateProductPrices instead open their own connection and transaction, run every statement
 * through a Connector with that transaction, and commit only after all rows succeed. Item queries
 * fall back to the product's own price and markup wherever a list holds no value.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Persistence;
using Brinevex.Pos.PriceLists.Pro.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Pro.Data
{
    public class PriceListRepository : Repository, IPriceListRepository
    {
        #region Queries

        /// <summary>
        /// SELECT_ALL is the base for SELECT_BY_ID and for the register and customer lookups below.
        /// The alias L must stay, because those queries append clauses that refer to it.
        /// </summary>
        private static readonly string SELECT_ALL = "SELECT L.Id, L.Name, L.ArePromotionsAllowed FROM PriceList AS L";

        private static readonly string SELECT_BY_ID = $"{SELECT_ALL} WHERE L.Id=@Id";

        /// <summary>
        /// The leading NULL stands in the item Id column, so these rows have the same 14-column
        /// layout as the item queries and can be read by the same itemExtractor. Taxes and barcodes
        /// are joined with LEFT JOIN so products with neither are kept, and a product with several
        /// taxes or barcodes comes back as one row per combination.
        /// </summary>
        private static readonly string _SELECT_PRODUCT_PRICES = "SELECT NULL, P.Id, P.Code, P.Name, P.Cost, P.IsTaxInclusivePrice, P.Markup, P.Price, T.Id, T.Rate, T.IsFixed, T.IsTaxOnTotal, P.ProductGroupId, B.Value FROM Product P LEFT JOIN ProductTax PT ON PT.ProductId = P.Id LEFT JOIN Tax T ON PT.TaxId = T.Id LEFT JOIN Barcode B ON B.ProductId = P.Id ";

        private static readonly string SELECT_PRODUCT_PRICES = $"{_SELECT_PRODUCT_PRICES} ORDER BY P.Name";

        private static readonly string SELECT_PRODUCT_PRICES_BY_GROUP = $"{_SELECT_PRODUCT_PRICES} WHERE (@ProductGroupId IS NULL AND ProductGroupId IS NULL) OR ProductGroupId = @ProductGroupId";

        /// <summary>
        /// With COALESCE the list value wins and the product value is the fallback. For a product
        /// price of 10, an item price of 8 gives 8, while a missing item or a NULL item price gives
        /// 10. I.Id is NULL for products the list does not hold.
        /// </summary>
        private static readonly string _SELECT_ITEMS_COLUMNS = "SELECT I.Id, P.Id, P.Code, P.Name, P.Cost, P.IsTaxInclusivePrice, COALESCE(I.Markup, P.Markup) AS Markup, COALESCE(I.Price, P.Price) AS Price, T.Id AS TaxId, T.Rate, T.IsFixed, T.IsTaxOnTotal, P.ProductGroupId, B.Value ";

        private static readonly string _SELECT_ITEMS = $"{_SELECT_ITEMS_COLUMNS} FROM Product P LEFT JOIN ProductTax PT ON PT.ProductId = P.Id LEFT JOIN Tax T ON PT.TaxId = T.Id LEFT JOIN PriceListItem I ON I.ProductId = P.Id AND I.PriceListId = @Id LEFT JOIN Barcode B ON B.ProductId = P.Id ";

        private static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID = $"{_SELECT_ITEMS} ORDER BY P.Name";

        /// <summary>
        /// Applies the same rule as SELECT_PRODUCT_PRICES_BY_GROUP, where NULL means ungrouped,
        /// with the group column qualified by P.
        /// </summary>
        private static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID_AND_GROUP_ID = $"{_SELECT_ITEMS} WHERE (@ProductGroupId IS NULL AND P.ProductGroupId IS NULL) OR P.ProductGroupId = @ProductGroupId";

        private static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID_AND_PRODUCT_IDS = $"{_SELECT_ITEMS} WHERE P.Id IN (@ProductIds)";

        private static readonly string DELETE = "DELETE FROM PriceList WHERE Id=@Id";

        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the new identity as a single value, which Insert reads with
        /// SelectValue&lt;int&gt;. Both timestamps come from the database server's clock.
        /// </summary>
        private static readonly string INSERT = "INSERT INTO PriceList (Name, ArePromotionsAllowed, DateCreated, DateUpdated) OUTPUT INSERTED.[Id] VALUES (@Name, @ArePromotionsAllowed, GETDATE(), GETDATE());";

        private static readonly string UPDATE = "UPDATE PriceList SET Name = @Name, ArePromotionsAllowed = @ArePromotionsAllowed, DateUpdated = GETDATE() WHERE Id = @Id";

        /// <summary>
        /// Returns the new item Id through OUTPUT as well; both Insert overloads read it back into
        /// the item.
        /// </summary>
        private static readonly string INSERT_ITEM = "INSERT INTO PriceListItem (PriceListId, ProductId, Price, Markup) OUTPUT INSERTED.[Id] VALUES (@PriceListId, @ProductId, @Price, @Markup)";

        private static readonly string UPDATE_ITEM = "UPDATE PriceListItem SET Price=@Price, Markup=@Markup WHERE Id=@Id";

        /// <summary>
        /// Writes a product's base price and markup. The item queries use these as the fallback for
        /// list entries that have no values of their own.
        /// </summary>
        private static readonly string UPDATE_PRODUCT_PRICE = "UPDATE Product SET Price=@Price, Markup=@Markup WHERE Id=@Id";

        private static readonly string SELECT_PRICE_LIST_PRICES_BY_PRODUCT_ID = @"  SELECT NULL,
                                                                                           P.Id AS ProductId,
                                                                                           P.Code AS ProductCode,
                                                                                           P.Name AS ProductName,
                                                                                           P.Cost,
                                                                                           P.IsTaxInclusivePrice,
                                                                                           P.Markup,
                                                                                           P.Price,
                                                                                           Tax.Id AS TaxId,
                                                                                           Tax.Rate AS TaxRate, 
                                                                                           Tax.IsFixed,
                                                                                           Tax.IsTaxOnTotal,
                                                                                           NULL,
                                                                                           NULL,
                                                                                           CAST(1 AS BIT)
                                                                                    FROM Product P 
                                                                                         LEFT JOIN ProductTax PT ON PT.ProductId = P.Id
                                                                                         LEFT JOIN Tax ON PT.TaxId = Tax.Id
                                                                                    WHERE P.Id=@ProductId          
                                                                                    UNION ALL 
                                                                                    SELECT T.Id,
                                                                                           P.Id AS ProductId,
                                                                                           P.Code AS ProductCode,
                                                                                           P.Name AS ProductName,
                                                                                           P.Cost,
                                                                                           P.IsTaxInclusivePrice,
                                                                                           COALESCE(T.Markup, P.Markup) AS Markup,
                                                                                           COALESCE(T.Price, P.Price) AS Price,
                                                                                           Tax.Id AS TaxId,
                                                                                           Tax.Rate AS TaxRate, 
                                                                                           Tax.IsFixed,
                                                                                           Tax.IsTaxOnTotal,
                                                                                           T.PriceListId,
                                                                                           T.PriceListName,
                                                                                           T.ArePromotionsAllowed
                                                                                    FROM (
                                                                                            SELECT L.Id AS PriceListId, L.Name AS PriceListName, L.ArePromotionsAllowed, I.Id, I.Price, I.Markup, @ProductId AS ProductId
                                                                                            FROM PriceList L LEFT JOIN PriceListItem I ON I.PriceListId = L.Id AND I.ProductId = @ProductId
                                                                                         ) AS T LEFT JOIN Product P ON T.ProductId = P.Id
                                                                                         LEFT JOIN ProductTax PT ON PT.ProductId = P.Id
                                                                                         LEFT JOIN Tax ON PT.TaxId = Tax.Id";

        /// <summary>
        /// The inner joins return rows only when the customer's assigned list has an explicit item
        /// for the product. I.Price and I.Markup come back as stored, with no fallback to the
        /// product. A customer with no list, or whose list lacks the product, yields no rows.
        /// </summary>
        private static readonly string SELECT_PRODUCT_PRICE_BY_CUSTOMER_ID = @" SELECT I.Id,
                                                                                       P.Id AS ProductId,
                                                                                       P.Code AS ProductCode,
                                                                                       P.Name AS ProductName,
                                                                                       P.Cost,
                                                                                       P.IsTaxInclusivePrice,
                                                                                       I.Markup,
                                                                                       I.Price,
                                                                                       Tax.Id AS TaxId,
                                                                                       Tax.Rate AS TaxRate, 
                                                                                       Tax.IsFixed,
                                                                                       Tax.IsTaxOnTotal,
                                                                                       L.Id AS PriceListId,
                                                                                       L.Name AS PriceListName,
                                                                                       L.ArePromotionsAllowed
                                                                                FROM   Product P 
	                                                                                   INNER JOIN PriceListItem I ON I.ProductId = P.Id
	                                                                                   INNER JOIN PriceList L ON L.Id = I.PriceListId
	                                                                                   INNER JOIN Customer C ON C.PriceListId = L.Id
	                                                                                   LEFT JOIN ProductTax PT ON PT.ProductId = P.Id
	                                                                                   LEFT JOIN Tax ON PT.TaxId = Tax.Id
                                                                                WHERE  P.Id = @ProductId AND C.Id = @CustomerId";

        private static readonly string SET_ACTIVE_PRICE_LIST = "UPDATE CashRegister SET PriceListId=@PriceListId WHERE Id=@Id";

        /// <summary>
        /// The inner join yields no row when the register has no list assigned or when the Id
        /// matches no register.
        /// </summary>
        private static readonly string GET_ACTIVE_PRICE_LIST = $"{SELECT_ALL} INNER JOIN CashRegister CR ON CR.PriceListId = L.Id WHERE CR.Id=@Id";

        private static readonly string GET_CUSTOMER_PRICE_LIST = $"{SELECT_ALL} INNER JOIN Customer C ON C.PriceListId = L.Id WHERE C.Id = @Id";

        private static readonly string SET_CUSTOMER_PRICE_LIST = "UPDATE Customer SET PriceListId = @PriceListId WHERE Id = @Id";

        private static readonly string DELETE_RRICE_LIST_ITEM = "DELETE FROM PriceListItem WHERE Id=@Id";

        private static readonly string DELETE_ALL_RRICE_ITEMS = "DELETE FROM PriceListItem WHERE ProductId=@Id";

        #endregion Queries

        #region Instances

        /// <summary>
        /// The mapper instances are static, so every call and every repository instance shares
        /// them. itemExtractor is paired with the 14-column item queries and itemExtendedExtractor
        /// with the two 15-column queries that add list name and promotion flag.
        /// </summary>
        static readonly PriceListRowMapper priceListRowMapper = new PriceListRowMapper();

        static readonly PriceListItemExtractor itemExtractor = new PriceListItemExtractor();

        static readonly PriceListItemExtendedExtractor itemExtendedExtractor = new PriceListItemExtendedExtractor();

        #endregion Instances

        #region Public methods

        public IEnumerable<PriceList> GetPriceLists() => GetList(SELECT_ALL, priceListRowMapper);

        /// <summary>
        /// Returns every product, priced from list id where it has an item and from the product
        /// otherwise, ordered by product name.
        /// </summary>
        public IEnumerable<PriceListItem> GetItems(object id) => GetList(SELECT_ITEMS_BY_PRICE_LIST_ID, QueryParameter.Single("Id", id), itemExtractor);

        /// <summary>
        /// Works like GetItems(id) but is limited to one product group. A null productGroupId
        /// selects the ungrouped products.
        /// </summary>
        public IEnumerable<PriceListItem> GetItems(object priceListId, object productGroupId)
            => GetList(SELECT_ITEMS_BY_PRICE_LIST_ID_AND_GROUP_ID,
                new[]
                {
                    new QueryParameter("Id", priceListId),
                    new QueryParameter("ProductGroupId", productGroupId)
                },
                itemExtractor);

        /// <summary>
        /// Returns the base prices of all products in the same row shape as list items, each with a
        /// NULL item Id.
        /// </summary>
        public IEnumerable<PriceListItem> GetProductsPrices() => GetList(SELECT_PRODUCT_PRICES, itemExtractor);

        public IEnumerable<PriceListItem> GetProductsPrices(object productGroupId) => GetList(SELECT_PRODUCT_PRICES_BY_GROUP, QueryParameter.Single("ProductGroupId", productGroupId), itemExtractor);

        public PriceList GetPriceList(object id) => Get(SELECT_BY_ID, QueryParameter.Single("Id", id), priceListRowMapper);

        /// <summary>
        /// Items are written only after the list row, because each INSERT_ITEM needs the identity
        /// returned into priceList.Id.
        /// </summary>
        public void Insert(PriceList priceList)
        {
            using (Connector connector = new Connector())
            using (SqlConnection connection = new SqlConnection(Connector.ConnectionString))
            {
                connection.Open();

                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The generated identity is stored on the object at once. If a later
                        // statement fails, the rollback removes the rows, but Ids already written
                        // into priceList and its items stay set.
                        priceList.Id = connector.SelectValue<int>(INSERT,
                            new[]
                            {
                                new QueryParameter("Name", priceList.Name),
                                new QueryParameter("ArePromotionsAllowed", priceList.ArePromotionsAllowed)
                            },
                            null,
                            transaction);

                        // The null-conditional test skips the items when Items is null or empty,
                        // so in either case the list is saved without items.
                        if (priceList.Items?.Any() == true)
                            priceList.Items.ForEach(x =>
                            {
                                x.Id = connector.SelectValue<int>(INSERT_ITEM, GetItemArgs(priceList.Id, x), null, transaction);
                            });

                        // Commit comes only after the list and all its items are written, so a
                        // failure part-way leaves none of them stored.
                        transaction.Commit();
                    }
                    catch
                    {
                        // A failing rollback is swallowed so that the bare throw rethrows the
                        // first exception with its stack trace, not the rollback error.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch { }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Items are matched by Id. A null Id means a new row, which is inserted and given its Id,
        /// and any other Id updates that row's Price and Markup. Items missing from the collection
        /// stay in the table; removing them goes through Delete(PriceListItem). All changes commit
        /// together or roll back as in Insert.
        /// </summary>
        public void Update(PriceList priceList)
        {
            using (Connector connector = new Connector())
            using (SqlConnection connection = new SqlConnection(Connector.ConnectionString))
            {
                connection.Open();

                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        connector.Execute(UPDATE,
                            new[]
                            {
                                new QueryParameter("Id", priceList.Id),
                                new QueryParameter("Name", priceList.Name),
                                new QueryParameter("ArePromotionsAllowed", priceList.ArePromotionsAllowed)
                            },
                            transaction);

                        if (priceList.Items?.Any() == true)
                            priceList.Items.ForEach(item =>
                            {
                                if (item.Id == null)
                                    item.Id = connector.SelectValue<int>(INSERT_ITEM, GetItemArgs(priceList.Id, item), null, transaction);
                                else
                                    connector.Execute(UPDATE_ITEM, GetItemUpdateArgs(item), transaction);
                            });

                        transaction.Commit();
                    }
                    catch
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch { }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Runs as a single statement outside any explicit transaction and writes the new Id back
        /// into item.
        /// </summary>
        public void Insert(PriceListItem item, object priceListId) => item.Id = Get<int>(INSERT_ITEM, GetItemArgs(priceListId, item));

        public void Update(PriceListItem item) => Execute(UPDATE_ITEM, GetItemUpdateArgs(item));

        public void Delete(object id) => Execute(DELETE, QueryParameter.Single("Id", id));

        /// <summary>
        /// Updates each product's base price and markup in one transaction, so either all products
        /// change or none do. A null or empty sequence runs no statement and commits an empty
        /// transaction.
        /// </summary>
        public void UpdateProductPrices(IEnumerable<Product> products)
        {
            using (Connector connector = new Connector())
            using (SqlConnection connection = new SqlConnection(Connector.ConnectionString))
            {
                connection.Open();

                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        if (products?.Any() == true)
                            products.ToList().ForEach(product =>
                            {
                                connector.Execute(UPDATE_PRODUCT_PRICE, GetProductArgs(product), transaction);
                            });

                        transaction.Commit();
                    }
                    catch
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch { }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Updates a single product without an explicit transaction.
        /// </summary>
        public void UpdateProductPrices(Product product) => Execute(UPDATE_PRODUCT_PRICE, GetProductArgs(product));

        public IEnumerable<PriceListItemExtended> GetProductPrices(object productId) => GetList(SELECT_PRICE_LIST_PRICES_BY_PRODUCT_ID, QueryParameter.Single("ProductId", productId), itemExtendedExtractor);

        /// <summary>
        /// selection.CashRegister must be set, since its Id is read directly. A null
        /// selection.PriceList passes NULL and clears the register's list.
        /// </summary>
        public void Save(PriceListSelection selection) => Execute(SET_ACTIVE_PRICE_LIST, new[] { new QueryParameter("PriceListId", selection.PriceList?.Id), new QueryParameter("Id", selection.CashRegister.Id) });

        public PriceList GetActivePriceList(CashRegister cashRegister) => Get(GET_ACTIVE_PRICE_LIST, QueryParameter.Single("Id", cashRegister.Id), priceListRowMapper);

        public PriceList GetCustomerPriceList(object customerId) => Get(GET_CUSTOMER_PRICE_LIST, QueryParameter.Single("Id", customerId), priceListRowMapper);

        public void SaveCustomerPriceList(object customerId, object priceListId) => Execute(SET_CUSTOMER_PRICE_LIST, new[] { new QueryParameter("Id", customerId), new QueryParameter("PriceListId", priceListId) });

        public IEnumerable<PriceListItem> GetItemsByProductIds(object priceListId, IEnumerable<object> productIds) => GetList(SELECT_ITEMS_BY_PRICE_LIST_ID_AND_PRODUCT_IDS, new[] { new QueryParameter("Id", priceListId), new QueryParameter("ProductIds", productIds) }, itemExtractor);

        /// <summary>
        /// FirstOrDefault gives the type's default when the query finds no row, which happens
        /// whenever the customer's list has no item for the product.
        /// </summary>
        public PriceListItemExtended GetProductPriceForCustomer(object customerId, object productId) => GetList(SELECT_PRODUCT_PRICE_BY_CUSTOMER_ID, new[] { new QueryParameter("CustomerId", customerId), new QueryParameter("ProductId", productId) }, itemExtendedExtractor).FirstOrDefault();

        public void Delete(PriceListItem item) => Execute(DELETE_RRICE_LIST_ITEM, QueryParameter.Single("Id", item.Id));

        /// <summary>
        /// productId must be a product Id; that product's item is removed from every price list.
        /// </summary>
        public void DeleteAll(object productId) => Execute(DELETE_ALL_RRICE_ITEMS, QueryParameter.Single("Id", productId));

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// The parameter names match the INSERT_ITEM placeholders. item.Product must be set,
        /// because its Id is read.
        /// </summary>
        private IEnumerable<QueryParameter> GetItemArgs(object priceListId, PriceListItem item)
        {
            return new QueryParameter[]
            {
                new QueryParameter("PriceListId", priceListId),
                new QueryParameter("ProductId", item.Product.Id),
                new QueryParameter("Price", item.Price),
                new QueryParameter("Markup", item.Markup)
            };
        }

        /// <summary>
        /// The names match UPDATE_PRODUCT_PRICE, and the product's Id selects the row to change.
        /// </summary>
        private static QueryParameter[] GetProductArgs(Product x)
        {
            return new[]
            {
                new QueryParameter("Price", x.Price),
                new QueryParameter("Markup", x.Markup),
                new QueryParameter("Id", x.Id)
            };
        }

        /// <summary>
        /// Only Price and Markup change; the item's Id selects the row.
        /// </summary>
        private static QueryParameter[] GetItemUpdateArgs(PriceListItem item)
        {
            return new QueryParameter[]
            {
                new QueryParameter("Price", item.Price),
                new QueryParameter("Markup", item.Markup),
                new QueryParameter("Id", item.Id)
            };
        }

        #endregion Private methods
    }
}
