/*
 * Reads and writes price lists, their per-product items and product base prices in a SQLite
 * database, using SQL text held in static strings and run through the Repository base's GetList,
 * Get and Execute helpers. Reads map rows through three shared mappers: priceListRowMapper for
 * list headers, itemExtractor for item rows, and itemExtendedExtractor for rows that also carry
 * the list's id, name and promotion flag. Writes that touch several rows are gathered into a
 * PreparedCommand list and passed to a single Execute call, with Inserted callbacks copying new
 * ids back onto the items. Insert and Update of a PriceList write the list row first, so its Id is
 * known before the item commands are built.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Lite.Data.RowMappers;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Lite.Data
{
    public class PriceListRepository : Repository, IPriceListRepository
    {
        /// <summary>
        /// Every list query builds on these three columns: SELECT_BY_ID and GET_ACTIVE append a
        /// WHERE and GET_CUSTOMER_PRICE_LIST an INNER JOIN, and the trailing space keeps the
        /// appended text apart.
        /// </summary>
        static readonly string SELECT_ALL = "SELECT L.Id, L.Name, L.ArePromotionsAllowed FROM PriceList AS L ";
        static readonly string SELECT_BY_ID = SELECT_ALL + " WHERE L.Id=:Id";

        /// <summary>
        /// The leading NULL fills the item Id column, because these rows are product prices not
        /// tied to any price list item.
        /// </summary>
        static readonly string _SELECT_PRODUCT_PRICES = "SELECT NULL, P.Id, P.Code, P.Name, P.Cost, P.IsTaxInclusivePrice, P.Markup, P.Price, T.Id, T.Rate, T.IsFixed, T.IsTaxOnTotal, P.ProductGroupId, B.Value FROM Product P LEFT JOIN ProductTax PT ON PT.ProductId = P.Id LEFT JOIN Tax T ON PT.TaxId = T.Id LEFT JOIN Barcode B ON B.ProductId = P.Id ";

        /// <summary>
        /// Only the ungrouped form is sorted by name; the group variant has no ORDER BY, so its
        /// rows come in whatever order SQLite yields.
        /// </summary>
        static readonly string SELECT_PRODUCT_PRICES = _SELECT_PRODUCT_PRICES + " ORDER BY P.Name";

        /// <summary>
        /// The NULL check lets a null group id select products with no group, since "= NULL" never
        /// matches in SQL.
        /// </summary>
        static readonly string SELECT_PRODUCT_PRICES_BY_GROUP = _SELECT_PRODUCT_PRICES + " WHERE (:ProductGroupId IS NULL AND P.ProductGroupId IS NULL) OR P.ProductGroupId = :ProductGroupId";

        /// <summary>
        /// COALESCE falls back to the product's own markup and price when the list has no item for
        /// that product.
        /// </summary>
        static readonly string _SELECT_ITEMS_COLUMNS = "SELECT I.Id, P.Id AS ProductId, P.Code, P.Name, P.Cost, P.IsTaxInclusivePrice, COALESCE(I.Markup, P.Markup) AS Markup, COALESCE(I.Price, P.Price) AS Price, T.Id AS TaxId, T.Rate, T.IsFixed, T.IsTaxOnTotal, P.ProductGroupId, B.Value ";

        /// <summary>
        /// The item join is a LEFT JOIN filtered by list id in the ON clause, so every product is
        /// returned even without an item in the list.
        /// </summary>
        static readonly string _SELECT_ITEMS = $"{_SELECT_ITEMS_COLUMNS}FROM Product P LEFT JOIN ProductTax PT ON PT.ProductId = P.Id LEFT JOIN Tax T ON PT.TaxId = T.Id LEFT JOIN PriceListItem I ON I.ProductId = P.Id AND I.PriceListId = :Id LEFT JOIN Barcode B ON B.ProductId = P.Id";

        /// <summary>
        /// The item queries join Barcode and ProductTax, so a product with two barcodes and one tax
        /// comes back as two rows; combining them is left to itemExtractor.
        /// </summary>
        static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID = _SELECT_ITEMS + " ORDER BY P.Name";

        /// <summary>
        /// Needs both :Id, for the item join, and :ProductGroupId; the group filter is the same as
        /// in SELECT_PRODUCT_PRICES_BY_GROUP, and the result is unsorted.
        /// </summary>
        static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID_AND_GROUP_ID = _SELECT_ITEMS + " WHERE (:ProductGroupId IS NULL AND P.ProductGroupId IS NULL) OR P.ProductGroupId = :ProductGroupId";

        /// <summary>
        /// The whole id collection is bound to one parameter inside IN, so the result depends on
        /// how the data layer expands that parameter.
        /// </summary>
        static readonly string SELECT_ITEMS_BY_PRICE_LIST_ID_AND_PRODUCT_IDS = _SELECT_ITEMS + " WHERE P.Id IN (:ProductIds)";

        /// <summary>
        /// Only the PriceList row is named; this statement does not touch the list's PriceListItem
        /// rows.
        /// </summary>
        static readonly string DELETE = "DELETE FROM PriceList WHERE Id=:Id";

        /// <summary>
        /// Id is left to the database and comes back through Execute's out parameter; both
        /// timestamps are set by SQLite as local-time text, not passed in by the caller.
        /// </summary>
        static readonly string INSERT = "INSERT INTO PriceList (Name, ArePromotionsAllowed, DateCreated, DateUpdated) VALUES (:Name, :ArePromotionsAllowed, datetime('now', 'localtime'), datetime('now', 'localtime'));";

        /// <summary>
        /// DateCreated is left as it was; only DateUpdated is refreshed on each update.
        /// </summary>
        static readonly string UPDATE = "UPDATE PriceList SET Name = :Name, ArePromotionsAllowed = :ArePromotionsAllowed, DateUpdated = datetime('now', 'localtime') WHERE Id = :Id";

        /// <summary>
        /// Used for a single item and in the batches built by Insert and Update of a whole list,
        /// always with arguments from GetItemArgs.
        /// </summary>
        static readonly string INSERT_ITEM = "INSERT INTO PriceListItem (PriceListId, ProductId, Price, Markup) VALUES (:PriceListId, :ProductId, :Price, :Markup)";

        /// <summary>
        /// Only Price and Markup change; an item's list and product stay as they were first
        /// inserted.
        /// </summary>
        static readonly string UPDATE_ITEM = "UPDATE PriceListItem SET Price=:Price, Markup=:Markup WHERE Id=:Id";

        /// <summary>
        /// Writes the product's own price and markup, which are the values the COALESCE fallbacks
        /// in the item queries return for products without an item.
        /// </summary>
        static readonly string UPDATE_PRODUCT_PRICE = "UPDATE Product SET Price=:Price, Markup=:Markup WHERE Id=:Id";

        /// <summary>
        /// Two statements in one command: clear every active flag first, then set the chosen list,
        /// so at most one list stays active.
        /// </summary>
        static readonly string SET_ACTIVE = "UPDATE PriceList SET IsActive=0 WHERE IsActive=1; UPDATE PriceList SET IsActive=1 WHERE Id=:Id";

        /// <summary>
        /// Reads the list that Save(PriceListSelection) flagged; Get maps a single list.
        /// </summary>
        static readonly string GET_ACTIVE = $"{SELECT_ALL} WHERE L.IsActive=1";

        /// <summary>
        /// No row comes back when the customer's PriceListId is null or matches no list.
        /// </summary>
        static readonly string GET_CUSTOMER_PRICE_LIST = $"{SELECT_ALL} INNER JOIN Customer C ON C.PriceListId = L.Id WHERE C.Id = :Id";

        static readonly string SET_CUSTOMER_PRICE_LIST = "UPDATE Customer SET PriceListId = :PriceListId WHERE Id = :Id";

        static readonly string DELETE_RRICE_ITEM = "DELETE FROM PriceListItem WHERE Id=:Id";
        /// <summary>
        /// Filters on ProductId, even though the parameter is named :Id.
        /// </summary>
        static readonly string DELETE_ALL_RRICE_ITEMS = "DELETE FROM PriceListItem WHERE ProductId=:Id";

        /// <summary>
        /// The first branch yields one row with the product's base price, marked by a NULL item id,
        /// a NULL list id and promotions allowed.
        /// </summary>
        static readonly string SELECT_PRICE_LIST_PRICES_BY_PRODUCT_ID = @"  SELECT NULL,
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
                                                                                           1
                                                                                    FROM Product P 
                                                                                         LEFT JOIN ProductTax PT ON PT.ProductId = P.Id
                                                                                         LEFT JOIN Tax ON PT.TaxId = Tax.Id
                                                                                    WHERE P.Id=:ProductId          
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
                                                                                            SELECT L.Id AS PriceListId, L.Name AS PriceListName, L.ArePromotionsAllowed, I.Id, I.Price, I.Markup, :ProductId AS ProductId
                                                                                            FROM PriceList L LEFT JOIN PriceListItem I ON I.PriceListId = L.Id AND I.ProductId = :ProductId
                                                                                         ) AS T LEFT JOIN Product P ON T.ProductId = P.Id
                                                                                         LEFT JOIN ProductTax PT ON PT.ProductId = P.Id
                                                                                         LEFT JOIN Tax ON PT.TaxId = Tax.Id";

        /// <summary>
        /// Inner joins mean no row comes back when the customer's list has no item for this product
        /// or the customer has no list.
        /// </summary>
        static readonly string SELECT_PRODUCT_PRICE_BY_CUSTOMER_ID = $@" SELECT I.Id,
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
                                                                                WHERE  P.Id = :ProductId AND C.Id = :CustomerId";


        /// <summary>
        /// These mappers are static, so every call on every repository instance shares them.
        /// </summary>
        static readonly PriceListRowMapper priceListRowMapper = new PriceListRowMapper();
        static readonly PriceListItemExtractor itemExtractor = new PriceListItemExtractor();
        static readonly PriceListItemExtendedExtractor itemExtendedExtractor = new PriceListItemExtendedExtractor();

        /// <summary>
        /// Returns every list with no ORDER BY.
        /// </summary>
        public IEnumerable<PriceList> GetPriceLists()
        {
            return GetList(SELECT_ALL, priceListRowMapper);
        }

        public IEnumerable<PriceListItem> GetItems(object id)
        {
            // Returns a row for every product whether or not this list has an item for it. With
            // list 3 holding an item priced 2.50 for product 7, product 7 reads 2.50 with the
            // item's Id, while product 8, which has no item, reads its own base price with a null
            // item Id.
            return GetList(SELECT_ITEMS_BY_PRICE_LIST_ID, SQLiteQueryParameter.Single("Id", id), itemExtractor);
        }

        public IEnumerable<PriceListItem> GetItems(object priceListId, object productGroupId)
        {
            return GetList(SELECT_ITEMS_BY_PRICE_LIST_ID_AND_GROUP_ID, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", priceListId), new SQLiteQueryParameter("ProductGroupId", productGroupId) }, itemExtractor);
        }

        public IEnumerable<PriceListItem> GetProductsPrices()
        {
            // Base prices for the whole catalogue; every row has a null item Id because no list is
            // involved.
            return GetList(SELECT_PRODUCT_PRICES, itemExtractor);
        }

        public IEnumerable<PriceListItem> GetProductsPrices(object productGroupId)
        {
            return GetList(SELECT_PRODUCT_PRICES_BY_GROUP, SQLiteQueryParameter.Single("ProductGroupId", productGroupId), itemExtractor);
        }

        public PriceList GetPriceList(object id)
        {
            return Get<PriceList>(SELECT_BY_ID, SQLiteQueryParameter.Single("Id", id), priceListRowMapper);
        }

        /// <summary>
        /// If the insert reports no rows, Id is left as it was, and items are still written with
        /// that Id.
        /// </summary>
        public void Insert(PriceList priceList)
        {
            // Execute returns the affected row count and gives the new row id through out; the id
            // is copied onto the list only when a row was written.
            if (Execute(INSERT, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Name", priceList.Name), new SQLiteQueryParameter("ArePromotionsAllowed", priceList.ArePromotionsAllowed) }, out long id) > 0)
            {
                priceList.Id = id;
            }

            // Create all pricelist items.
            if (priceList.Items?.Any() == true)
            {
                List<PreparedCommand> cmds = new List<PreparedCommand>();

                // All item inserts are queued and sent in one Execute call rather than one call
                // per item.
                priceList.Items.ForEach(x =>
                {
                    // GetItemArgs runs while the commands are queued, so every item uses the list
                    // Id just set; each Inserted callback later writes the new item row's id back
                    // onto its own item.
                    cmds.Add(new PreparedCommand(INSERT_ITEM, GetItemArgs(priceList.Id, x)) { Inserted = id => x.Id = id });
                });

                // No item is written before this call, which comes after the list row exists.
                Execute(cmds);
            }
        }

        public void Insert(PriceListItem item, object priceListId)
        {
            // The new id is assigned to the item whatever Execute returns.
            Execute(INSERT_ITEM, GetItemArgs(priceListId, item), out long id);

            item.Id = id;
        }

        public void Update(PriceListItem item)
        {
            // Writes only Price and Markup to the row with item.Id.
            Execute(UPDATE_ITEM, GetItemUpdateArgs(item));
        }

        /// <summary>
        /// Items with a null Id are inserted into this list; all others are updated by their own
        /// Id, so the list Id is not checked on update.
        /// </summary>
        public void Update(PriceList priceList)
        {
            // The list row is updated first; its Id is the one that new items below are attached
            // to.
            Execute(UPDATE, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", priceList.Id), new SQLiteQueryParameter("Name", priceList.Name), new SQLiteQueryParameter("ArePromotionsAllowed", priceList.ArePromotionsAllowed) });

            // Create or update all pricelist items.
            if (priceList.Items?.Any() == true)
            {
                List<PreparedCommand> cmds = new List<PreparedCommand>();

                priceList.Items.ForEach(item =>
                {
                    if (item.Id == null)
                    {
                        // The Inserted callback fills item.Id, so a later Update of the same list
                        // sends an UPDATE for this item instead of a second insert.
                        cmds.Add(new PreparedCommand(INSERT_ITEM, GetItemArgs(priceList.Id, item)) { Inserted = id => item.Id = id });
                    }
                    else
                    {
                        cmds.Add(new PreparedCommand(UPDATE_ITEM, GetItemUpdateArgs(item)));
                    }
                });

                // Inserts and updates go out together in the order the items are listed.
                Execute(cmds);
            }
        }

        public void Delete(object id)
        {
            // Removes the list row only, as DELETE shows.
            Execute(DELETE, SQLiteQueryParameter.Single("Id", id));
        }

        /// <summary>
        /// A null or empty collection sends nothing to the database.
        /// </summary>
        public void UpdateProductPrices(IEnumerable<Product> products)
        {
            // Any starts one pass over products and the foreach below starts another, so a lazy
            // sequence is enumerated twice.
            if (products?.Any() == true)
            {
                List<PreparedCommand> cmds = new List<PreparedCommand>();

                foreach (var p in products)
                {
                    // Each product is updated by its own Id with its current Price and Markup.
                    cmds.Add(new PreparedCommand(UPDATE_PRODUCT_PRICE, GetProductArgs(p)));
                }

                Execute(cmds);
            }
        }

        public void UpdateProductPrices(Product product)
        {
            // Single-product form of the batch above, sent as one statement.
            Execute(UPDATE_PRODUCT_PRICE, GetProductArgs(product));
        }

        public IEnumerable<PriceListItemExtended> GetProductPrices(object productId)
        {
            // Product 5 with a base price of 10.00 and two lists, A holding an item at 12.00 and B
            // holding none, gives three rows: a NULL list with 10.00, list A with 12.00 and its
            // item id, and list B with 10.00 and a null item id. A product with several taxes
            // repeats each of these rows.
            return GetList(SELECT_PRICE_LIST_PRICES_BY_PRODUCT_ID, SQLiteQueryParameter.Single("ProductId", productId), itemExtendedExtractor);
        }

        public void Save(PriceListSelection selection)
        {
            // Only selection.PriceList.Id is used, so neither selection nor its PriceList may be
            // null.
            Execute(SET_ACTIVE, SQLiteQueryParameter.Single("Id", selection.PriceList.Id));
        }

        /// <summary>
        /// The cash register is not used; there is a single active list for the whole database.
        /// </summary>
        public PriceList GetActivePriceList(CashRegister cashRegister)
        {
            return Get<PriceList>(GET_ACTIVE, priceListRowMapper);
        }

        public PriceList GetCustomerPriceList(object customerId)
        {
            // The customer id binds to :Id, which filters on C.Id in the join.
            return Get<PriceList>(GET_CUSTOMER_PRICE_LIST, SQLiteQueryParameter.Single("Id", customerId), priceListRowMapper);
        }

        public void SaveCustomerPriceList(object customerId, object priceListId)
        {
            // GET_CUSTOMER_PRICE_LIST and SELECT_PRODUCT_PRICE_BY_CUSTOMER_ID later join on the
            // PriceListId written here.
            Execute(SET_CUSTOMER_PRICE_LIST, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", customerId), new SQLiteQueryParameter("PriceListId", priceListId) });
        }

        /// <summary>
        /// The list id binds to :Id inside the item join, and the product ids go to the IN filter.
        /// </summary>
        public IEnumerable<PriceListItem> GetItemsByProductIds(object priceListId, IEnumerable<object> productIds)
        {
            return GetList(SELECT_ITEMS_BY_PRICE_LIST_ID_AND_PRODUCT_IDS, new SQLiteQueryParameter[] { new SQLiteQueryParameter("Id", priceListId), new SQLiteQueryParameter("ProductIds", productIds) }, itemExtractor);
        }

        public PriceListItemExtended GetProductPriceForCustomer(object customerId, object productId)
        {
            // Taxes are merged per price list by the extractor, so FirstOrDefault takes the
            // customer's single list row, or null if none.
            return GetList(SELECT_PRODUCT_PRICE_BY_CUSTOMER_ID, new SQLiteQueryParameter[] { new SQLiteQueryParameter("CustomerId", customerId), new SQLiteQueryParameter("ProductId", productId) }, itemExtendedExtractor).FirstOrDefault();
        }

        public void Delete(PriceListItem priceListItem)
        {
            // Removes one item by its Id; in this list's item queries the product then falls back
            // to its base price through COALESCE.
            Execute(DELETE_RRICE_ITEM, SQLiteQueryParameter.Single("Id", priceListItem.Id));
        }

        /// <summary>
        /// This removes the product's items from every price list, not from one list.
        /// </summary>
        public void DeleteAll(object productId)
        {
            Execute(DELETE_ALL_RRICE_ITEMS, SQLiteQueryParameter.Single("Id", productId));
        }

        /// <summary>
        /// Parameter names must match the INSERT_ITEM placeholders; item.Product must not be null.
        /// </summary>
        static IEnumerable<SQLiteQueryParameter> GetItemArgs(object priceListId, PriceListItem item)
        {
            // The list id is passed in rather than read from the item, so Insert and Update can
            // attach items to a list whose Id was only just set.
            return new SQLiteQueryParameter[]
                {
                    new SQLiteQueryParameter("PriceListId", priceListId),
                    new SQLiteQueryParameter("ProductId", item.Product.Id),
                    new SQLiteQueryParameter("Price", item.Price),
                    new SQLiteQueryParameter("Markup", item.Markup)
                };
        }

        static SQLiteQueryParameter[] GetProductArgs(Product product)
        {
            // Id fills the WHERE clause of UPDATE_PRODUCT_PRICE; Price and Markup are the new
            // values.
            return new SQLiteQueryParameter[]
                {
                    new SQLiteQueryParameter("Price", product.Price),
                    new SQLiteQueryParameter("Markup", product.Markup),
                    new SQLiteQueryParameter("Id", product.Id)
                };
        }

        static SQLiteQueryParameter[] GetItemUpdateArgs(PriceListItem item)
        {
            // Used for single-item updates and inside the batch in Update(PriceList); item.Id must
            // identify an existing row.
            return new SQLiteQueryParameter[]
                {
                    new SQLiteQueryParameter("Price", item.Price),
                    new SQLiteQueryParameter("Markup", item.Markup),
                    new SQLiteQueryParameter("Id", item.Id)
                };
        }
    }
}
