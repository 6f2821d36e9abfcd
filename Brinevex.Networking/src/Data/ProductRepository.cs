/*
 * Stores and loads point-of-sale products in SQL Server, together with their tax links, barcodes
 * and comments. Reads join those child tables onto Product, so one product can span several rows;
 * the shared extractors and row mappers turn those rows into products or a group hierarchy. Each
 * public write that touches several tables opens its own connection and transaction, then calls
 * InsertProductInternal or UpdateProductInternal. Those two methods write the product row first
 * and then replace or sync the child rows with AddProductTax, AddBarcodes and AddComments. The two
 * Import overloads reuse the same helpers for a flat list matched by code or name, and for a
 * nested group tree. A FiscalItem table keeps a PLU, name and tax code per product, and
 * GetFiscalProducts compares products against it.
 */
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Brinevex.Networking.Data
{
    /// <summary>
    /// Repository for Product rows. Simple reads and single-statement writes go through the base
    /// class helpers (GetList, Get, Execute). Multi-table writes run on an explicit SqlTransaction
    /// shared by every statement of the operation.
    /// </summary>
    public class ProductRepository : EntityRepository<Product>
    {
        #region Static

        /// <summary>
        /// One logger for the class, named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Base product query that the filtered and sorted variants extend. The LEFT JOINs keep
        /// products that have no tax, barcode or comment, with NULLs in those columns. They also
        /// repeat a product once per tax × barcode × comment combination: two barcodes and one
        /// comment give two rows. Several selected columns share a name (Id, Code, Name), so the
        /// column order matters to whatever reads these rows.
        /// </summary>
        private static readonly string SELECT_ALL = @"SELECT    P.Id, 
                                                                    P.ProductGroupId, 
                                                                    P.Name, 
                                                                    P.Code, 
                                                                    P.PLU, 
                                                                    P.Price, 
                                                                    P.IsTaxInclusivePrice, 
                                                                    P.MeasurementUnit, 
                                                                    P.IsPriceChangeAllowed, 
                                                                    P.IsService, 
                                                                    P.IsUsingDefaultQuantity, 
                                                                    Tax.Id, 
                                                                    Tax.Rate, 
                                                                    Tax.Code, 
                                                                    Tax.Name, 
                                                                    Tax.IsFixed, 
                                                                    Tax.IsTaxOnTotal, 
                                                                    P.IsEnabled,
                                                                    P.Description,
                                                                    P.Cost,
                                                                    P.Markup,
                                                                    P.DateCreated,
                                                                    P.DateUpdated,
                                                                    BC.Id,
                                                                    BC.Value,
                                                                    P.Image,
                                                                    P.Color,
                                                                    PC.Comment,
                                                                    P.AgeRestriction,
                                                                    P.LastPurchasePrice,
                                                                    P.Rank
                                                            FROM    Product P 
                                                                    LEFT JOIN ProductTax PT ON P.Id = PT.ProductId 
                                                                    LEFT JOIN Tax ON Tax.Id = PT.TaxId
                                                                    LEFT JOIN Barcode BC ON BC.ProductId = P.Id 
                                                                    LEFT JOIN ProductComment PC ON PC.ProductId = P.Id";

        /// <summary>
        /// Inserts one product and returns its new identity through OUTPUT INSERTED.[Id], which
        /// callers read with SelectValue&lt;int&gt;. DateCreated and DateUpdated come from the
        /// server clock. PLU, Rank and LastPurchasePrice are not produced by GetQueryArguments, so
        /// callers must add those three parameters.
        /// </summary>
        private static readonly string INSERT_PRODUCT = @"INSERT INTO Product 
                                                          (
                                                            ProductGroupId, 
                                                            Name, 
                                                            Code, 
                                                            PLU, 
                                                            Price, 
                                                            IsTaxInclusivePrice,
                                                            MeasurementUnit, 
                                                            IsPriceChangeAllowed, 
                                                            IsService, 
                                                            IsUsingDefaultQuantity,
                                                            IsEnabled,
                                                            AgeRestriction,
                                                            Description,
                                                            Cost,
                                                            LastPurchasePrice,
                                                            Markup,
                                                            Image,
                                                            Color,
                                                            Rank,
                                                            DateCreated,
                                                            DateUpdated
                                                           ) OUTPUT INSERTED.[Id]
                                                           VALUES 
                                                           (
                                                            @ProductGroupId, 
                                                            @Name, 
                                                            @Code, 
                                                            @PLU, 
                                                            @Price, 
                                                            @IsTaxInclusivePrice,
                                                            @MeasurementUnit, 
                                                            @IsPriceChangeAllowed, 
                                                            @IsService, 
                                                            @IsUsingDefaultQuantity,
                                                            @IsEnabled,
                                                            @AgeRestriction,
                                                            @Description,
                                                            @Cost,
                                                            @LastPurchasePrice,
                                                            @Markup,
                                                            @Image,
                                                            @Color,
                                                            @Rank,
                                                            GETDATE(),
                                                            GETDATE()
                                                           )";

        /// <summary>
        /// Full product update used by UpdateProductInternal. It leaves PLU, Rank,
        /// LastPurchasePrice and DateCreated as stored.
        /// </summary>
        private static readonly string UPDATE_PRODUCT = @"UPDATE Product SET
	                                                             ProductGroupId=@ProductGroupId, 
	                                                             Name=@Name, 
	                                                             Code=@Code, 
	                                                             Price=@Price, 
	                                                             IsTaxInclusivePrice=@IsTaxInclusivePrice,
	                                                             MeasurementUnit=@MeasurementUnit, 
	                                                             IsPriceChangeAllowed=@IsPriceChangeAllowed, 
	                                                             IsService=@IsService, 
	                                                             IsEnabled=@IsEnabled, 
	                                                             IsUsingDefaultQuantity=@IsUsingDefaultQuantity,
	                                                             Description=@Description,
	                                                             Cost=@Cost,
	                                                             Markup=@Markup,
	                                                             Image=@Image,
	                                                             Color=@Color,
	                                                             AgeRestriction=@AgeRestriction,
	                                                             DateUpdated=@DateUpdated
	                                                       WHERE Id=@Id";

        /// <summary>
        /// Update used by the flat Import. Unlike UPDATE_PRODUCT, it also leaves Image, Color and
        /// AgeRestriction untouched, so an imported row keeps those values from the database.
        /// </summary>
        private static readonly string UPDATE_CSV_PRODUCT = @"UPDATE Product SET
	                                                                 ProductGroupId=@ProductGroupId, 
	                                                                 Name=@Name, 
	                                                                 Code=@Code, 
	                                                                 MeasurementUnit=@MeasurementUnit, 
	                                                                 Cost=@Cost,
	                                                                 Markup=@Markup,
	                                                                 Price=@Price, 
	                                                                 IsTaxInclusivePrice=@IsTaxInclusivePrice,
	                                                                 IsEnabled=@IsEnabled,
	                                                                 IsService=@IsService,
	                                                                 IsPriceChangeAllowed=@IsPriceChangeAllowed, 
	                                                                 IsUsingDefaultQuantity=@IsUsingDefaultQuantity,
	                                                                 Description=@Description,
	                                                                 DateUpdated=@DateUpdated
	                                                        WHERE    Id=@Id";

        /// <summary>
        /// IDENT_CURRENT reports the last identity value generated for the Product table in any
        /// session or scope. It is returned as a numeric type, which is why GetLastProductId
        /// converts it.
        /// </summary>
        private static readonly string GET_LAST_PRODUCT_ID = "SELECT IDENT_CURRENT('Product')";

        /// <summary>
        /// Clears the FiscalItem row for one PLU. InsertFiscalItem runs it before inserting so that
        /// the insert replaces any earlier row for that PLU.
        /// </summary>
        private static readonly string DELETE_FISCAL_ITEM = @"DELETE FROM FiscalItem WHERE PLU=@PLU";
        private static readonly string DELETE_FISCAL_ITEMS = @"DELETE FROM FiscalItem";
        private static readonly string INSERT_FISCAL_ITEM = @"INSERT INTO FiscalItem (PLU, Name, TaxCode) VALUES (@PLU, @Name, @TaxCode)";

        /// <summary>
        /// Enabled products only. Rank sorts first (ascending), and the name or code breaks ties
        /// within equal ranks.
        /// </summary>
        private static readonly string SELECT_POS_PRODUCTS_SORTED_BY_NAME = SELECT_ALL + " WHERE P.IsEnabled=1 ORDER BY P.Rank, P.Name";
        private static readonly string SELECT_POS_PRODUCTS_SORTED_BY_CODE = SELECT_ALL + " WHERE P.IsEnabled=1 ORDER BY P.Rank, P.Code";

        /// <summary>
        /// Same ordering as the POS variants but including disabled products.
        /// </summary>
        private static readonly string SELECT_PRODUCTS_SORTED_BY_NAME = SELECT_ALL + " ORDER BY P.Rank, P.Name";
        private static readonly string SELECT_PRODUCTS_SORTED_BY_CODE = SELECT_ALL + " ORDER BY P.Rank, P.Code";

        private static readonly string SELECT_PRODUCT_BY_ID = SELECT_ALL + " WHERE P.Id=@Id";
        private static readonly string SELECT_PRODUCT_BY_CODE = SELECT_ALL + " WHERE P.Code=@code";

        /// <summary>
        /// Finds enabled products with a positive price that need a FiscalItem entry. The first
        /// half picks PLUs that have no FiscalItem row. The second half picks PLUs whose stored
        /// name or tax code differs from the product's current name or tax code. The two halves are
        /// disjoint by PLU. The INNER JOINs drop products without a tax and return one row per
        /// linked tax.
        /// </summary>
        private static readonly string SELECT_FISCAL_PRODUCTS =
                                                    @"  SELECT  P.PLU, P.Name, T.Code, P.Price 
                                                                    FROM    Product P 
                                                                            INNER JOIN ProductTax PT ON PT.ProductId = P.Id 
                                                                            INNER JOIN Tax T ON PT.TaxId = T.Id 
                                                                    WHERE   P.IsEnabled = 1 AND P.Price > 0 AND P.PLU NOT IN (SELECT PLU FROM FiscalItem)
                                                                    UNION ALL
                                                                    SELECT  P.PLU, P.Name, T.Code, P.Price 
                                                                    FROM    Product P 
                                                                            INNER JOIN ProductTax PT ON PT.ProductId = P.Id 
                                                                            INNER JOIN Tax T ON PT.TaxId = T.Id 
                                                                            INNER JOIN FiscalItem F ON P.PLU = F.PLU 
                                                                    WHERE   P.IsEnabled = 1 AND P.Price > 0 AND (P.Name <> F.Name OR T.Code <> F.TaxCode)";

        /// <summary>
        /// Next PLU is the highest stored PLU plus one, or 1 on an empty table. For example, stored
        /// PLUs 3 and 7 give 8.
        /// </summary>
        private static readonly string GET_NEXT_PLU = @"SELECT ISNULL(MAX(PLU) + 1, 1) FROM Product";

        /// <summary>
        /// TRY_CONVERT turns non-numeric codes into NULL, which MAX ignores. For example, codes
        /// "12", "A5" and "40" give 41. With no numeric code at all, the result is 1.
        /// </summary>
        private static readonly string GET_NEXT_CODE = "SELECT ISNULL(MAX(TRY_CONVERT(INTEGER, Code)) + 1, 1) FROM Product";

        /// <summary>
        /// TOP 1 without ORDER BY: when several products share a code, which Id comes back is not
        /// fixed. SELECT_PRODUCT_ID_BY_NAME behaves the same way for names.
        /// </summary>
        private static readonly string SELECT_PRODUCT_ID_BY_CODE = "SELECT TOP 1 Id FROM Product WHERE Code=@Code";

        private static readonly string SELECT_PRODUCT_GROUP_ID = "SELECT ProductGroupId FROM Product WHERE Id=@Id";

        private static readonly string SELECT_PRODUCT_ID_BY_NAME = "SELECT TOP 1 Id FROM Product WHERE Name=@Name";

        private static readonly string SELECT_PRODUCT_ID_BY_BARCODE = "SELECT ProductId FROM Barcode WHERE Value=@Barcode";

        private static readonly string SELECT_BARCODES_BY_PRODUCT_ID = @"SELECT id, Value FROM Barcode WHERE ProductId=@ProductId";

        private static readonly string DELETE_BARCODE_BY_ID = @"DELETE FROM Barcode WHERE Id=@Id";

        private static readonly string INSERT_BARCODE = @"INSERT INTO Barcode (ProductId, Value) OUTPUT INSERTED.[Id] VALUES (@ProductId, @Value)";

        /// <summary>
        /// Returns 1 when at least one product row exists and 0 otherwise. HasProducts turns this
        /// into a bool.
        /// </summary>
        private static readonly string PRODUCTS_EXISTS = "SELECT CASE WHEN EXISTS(SELECT 1 FROM Product) THEN 1 ELSE 0 END";

        private static readonly string UPDATE_PARENT_GROUP = "UPDATE Product SET ProductGroupId=@ProductGroupId WHERE Id=@Id";


        /// <summary>
        /// Same joined rows as SELECT_ALL, limited to one group and with no ORDER BY.
        /// </summary>
        private static readonly string SELECT_BY_GROUP_ID = SELECT_ALL + " WHERE P.ProductGroupId=@id";

        private static readonly string UPDATE_IMAGE_AND_COLOR = "UPDATE Product SET Image=@Image, Color=@Color WHERE Id=@Id";

        private static readonly string UPDATE_PRICES_AND_MARKUP = "UPDATE Product SET Cost=@CostPrice, Price=@Price, Markup=@Markup WHERE Id=@Id";

        private static readonly string UPDATE_LAST_PURCHASE_PRICE = "UPDATE Product SET LastPurchasePrice=@LastPurchasePrice WHERE Id=@Id";

        private static readonly string DELETE_COMMENTS_BY_PRODUCT_ID = "DELETE FROM ProductComment WHERE ProductId=@Id";
        private static readonly string INSERT_COMMENT = "INSERT INTO ProductComment (ProductId, Comment) VALUES (@Id, @Comment)";

        private static readonly string DELETE_TAX_BY_PRODUCT_ID = "DELETE FROM ProductTax WHERE ProductId=@Id";
        private static readonly string INSERT_PRODUCT_TAX = "INSERT INTO ProductTax (ProductId, TaxId) VALUES (@Id, @TaxId)";

        /// <summary>
        /// Relinks every product that uses the old tax to the new one in a single statement.
        /// </summary>
        private static readonly string REPLACE_TAX = "UPDATE ProductTax SET TaxId=@NewTaxId WHERE TaxId=@OldTaxId";

        private static readonly string SET_RANK = "UPDATE Product SET Rank=@Rank WHERE Id=@Id";
        /// <summary>
        /// Sets Rank to 0 on every product.
        /// </summary>
        private static readonly string RESET_RANK = "UPDATE Product SET Rank=0";

        /// <summary>
        /// Highest rank, or 0 when the table is empty or every Rank is NULL.
        /// </summary>
        private static readonly string GET_MAX_RANK = "SELECT COALESCE(MAX(Rank), 0) FROM Product";

        /// <summary>
        /// Mapper and extractor instances are static, so one of each is shared by every repository
        /// instance.
        /// </summary>
        private static readonly ProductExtractor productExtractor = new ProductExtractor();
        private static readonly ProductGroupHierarchyExtractor productGroupHierarchyExtractor = new ProductGroupHierarchyExtractor();
        private static readonly FiscalProductRowMapper fiscalProductRowMapper = new FiscalProductRowMapper();
        private static readonly BarcodeRowMapper barcodeRowMapper = new BarcodeRowMapper();

        /// <summary>
        /// Builds the parameters shared by INSERT_PRODUCT, UPDATE_PRODUCT and UPDATE_CSV_PRODUCT.
        /// It returns a List so callers can append Id, or PLU, Rank and LastPurchasePrice. A
        /// product with no group sends a NULL ProductGroupId. The measurement unit is stored by its
        /// Name.
        /// </summary>
        private static List<QueryParameter> GetQueryArguments(Product product)
        {
            // Color falls back to "Transparent" when null. DateUpdated uses the local clock here,
            // while inserts stamp both dates with the server's GETDATE().
            var parameters = new QueryParameter[]
                {
                    new QueryParameter("ProductGroupId", product.Group?.Id),
                    new QueryParameter("Name", product.Name),
                    new QueryParameter("Code", product.Code),

                    new QueryParameter("Price", product.Price),
                    new QueryParameter("IsTaxInclusivePrice", product.IsTaxInclusivePrice),
                    new QueryParameter("MeasurementUnit", product.MeasurementUnit?.Name),
                    new QueryParameter("IsPriceChangeAllowed", product.IsPriceChangeAllowed),
                    new QueryParameter("IsService", product.IsService),
                    new QueryParameter("IsUsingDefaultQuantity", product.IsUsingDefaultQuantity),
                    new QueryParameter("IsEnabled", product.IsEnabled),
                    new QueryParameter("Description", product.Description),
                    new QueryParameter("Cost", product.Cost),
                    new QueryParameter("Markup", product.Markup),
                    new ImageQueryParameter("Image", product.Image),
                    new QueryParameter("Color", product.Color ?? "Transparent"),
                    new QueryParameter("AgeRestriction", product.AgeRestriction),
                    new QueryParameter("DateUpdated", DateTime.Now),
                };

            return new List<QueryParameter>(parameters);
        }

        /// <summary>
        /// Syncs a product's barcode rows. When existingBarcodes (the stored rows) is passed, it
        /// first deletes stored barcodes that Barcode equality does not find in product.Barcodes,
        /// plus every repeated value after its first occurrence. It then inserts product barcodes
        /// whose Id is still 0, writing the new Id back to each one. Without existingBarcodes,
        /// nothing is deleted and every unsaved barcode is inserted.
        /// </summary>
        private static void AddBarcodes(Product product, Connector connector, SqlTransaction transaction, IEnumerable<Barcode> existingBarcodes = default)
        {
            if (existingBarcodes != default)
            {
                // ToList makes a mutable copy so the duplicate scan below can append to it.
                var barcodesToRemove = existingBarcodes.Except(product.Barcodes).ToList();

                // The duplicate scan only runs when fewer distinct values exist than rows. For
                // stored values A, A, B, the counts are 2 versus 3. The scan then keeps the first
                // A and queues the second A for deletion.
                if (existingBarcodes.Select(x => x.Value).Distinct().Count() != existingBarcodes.Count())
                {
                    var existingBarcodeValues = new HashSet<string>();

                    foreach (var barcode in existingBarcodes)
                    {
                        if (existingBarcodeValues.Contains(barcode.Value))
                        {
                            barcodesToRemove.Add(barcode);
                        }
                        else
                        {
                            existingBarcodeValues.Add(barcode.Value);
                        }
                    }
                }

                foreach (var barcodeToRemove in barcodesToRemove)
                {
                    // Deletes by row Id, so each stored duplicate is removed individually even
                    // when values match.
                    connector.Execute(DELETE_BARCODE_BY_ID, QueryParameter.Single("Id", barcodeToRemove.Id), transaction);
                }
            }
            var queryParameters = new List<QueryParameter>
            {
                    new QueryParameter("ProductId", product.Id)
            };

            // A single Value parameter object is reused. Its Value is overwritten before each
            // insert, and the same list goes to every INSERT_BARCODE call.
            var valueParam = new QueryParameter("Value", default);
            queryParameters.Add(valueParam);

            // Id 0 marks a barcode not yet stored. Barcodes that already have an Id are left as
            // they are.
            foreach (var barcode in product.Barcodes.Where(x => x.Id == default))
            {
                // A new barcode that Equals reports as matching a stored one is not inserted
                // again.
                if (existingBarcodes == null || !existingBarcodes.Any(x => x.Equals(barcode)))
                {

                    valueParam.Value = barcode.Value;

                    // The OUTPUT clause returns the identity, which is copied onto the in-memory
                    // barcode so it will not be re-inserted later.
                    barcode.Id = connector.SelectValue<int>(INSERT_BARCODE, queryParameters, default, transaction);
                }
            }
        }

        /// <summary>
        /// Replaces all comments of the product: stored comments are always deleted first, so a
        /// product without comments ends up with none in the database.
        /// </summary>
        private static void AddComments(Product product, Connector connector, SqlTransaction transaction)
        {
            connector.Execute(DELETE_COMMENTS_BY_PRODUCT_ID, QueryParameter.Single("Id", product.Id), transaction);

            if (product.HasComments)
            {
                foreach (string comment in product.Comments)
                {
                    connector.Execute(INSERT_COMMENT, new QueryParameter("Id", product.Id),
                                                      new QueryParameter("Comment", comment), transaction);
                }
            }
        }

        /// <summary>
        /// Replaces the product's tax links in the same delete-then-insert way. Taxes must be
        /// non-null, and each tax must already have a stored Id.
        /// </summary>
        private static void AddProductTax(Product product, Connector connector, SqlTransaction transaction)
        {
            connector.Execute(DELETE_TAX_BY_PRODUCT_ID, QueryParameter.Single("Id", product.Id), transaction);

            foreach (Tax tax in product.Taxes)
            {
                connector.Execute(INSERT_PRODUCT_TAX, new QueryParameter("Id", product.Id),
                                                      new QueryParameter("TaxId", tax.Id), transaction);
            }
        }
        #endregion

        #region Local methods

        /// <summary>
        /// Reads through the base class outside any transaction.
        /// </summary>
        private IEnumerable<Barcode> GetBarcodes(object productId)
        {
            return GetList(SELECT_BARCODES_BY_PRODUCT_ID, QueryParameter.Single("ProductId", productId), barcodeRowMapper);
        }

        /// <summary>
        /// Imports one node of a group tree inside the caller's transaction. A group with a null Id
        /// is inserted, otherwise updated, and then its children are imported recursively. Any node
        /// that is not a ProductGroup is cast to Product and inserted or updated the same way,
        /// after any of its taxes with Id 0 have been inserted. Every failure is logged with the
        /// item's name and rethrown, so the caller can roll back the whole tree.
        /// </summary>
        private void ImportItem(PosItem item, Connector connector, SqlTransaction transaction)
        {
            if (item is ProductGroup productGroup)
            {
                try
                {
                    if (item.Id == null)
                    {
                        ProductGroupHelper.Insert(productGroup, connector, transaction);
                    }
                    else
                    {
                        ProductGroupHelper.Update(productGroup, connector, transaction);
                    }
                }
                catch (Exception exc)
                {
                    logger.Error($"Error importing product group \"{item.Name}\"", exc);

                    throw;
                }

                foreach (var childItem in productGroup.Items)
                {
                    // Each child's Group is set to the parent before recursing, so
                    // GetQueryArguments takes ProductGroupId from this group.
                    childItem.Group = item as ProductGroup;

                    ImportItem(childItem, connector, transaction);
                }
            }
            else
            {
                // New taxes are stored before the product so AddProductTax can link them. A
                // non-group item that is not a Product makes the cast null and fails here.
                foreach (var tax in (item as Product).Taxes.Where(x => x.Id == default))
                {
                    try
                    {
                        TaxRateHelper.Insert(tax, connector, transaction);
                    }
                    catch (Exception exc)
                    {
                        logger.Error($"Error importing tax \"{tax.Name}\"", exc);

                        throw;
                    }
                }

                try
                {
                    if (item.Id == null)
                    {
                        InsertProductInternal(item as Product, connector, transaction);
                    }
                    else
                    {
                        UpdateProductInternal(item as Product, connector, transaction);
                    }
                }
                catch (Exception exc)
                {
                    logger.Error($"Error importing product \"{item.Name}\"", exc);

                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Unsorted, unfiltered read of every product.
        /// </summary>
        public override IEnumerable<Product> All()
        {
            return GetList(SELECT_ALL, productExtractor);
        }

        /// <summary>
        /// The hierarchy extractor arranges the rows into groups, using productGroupsDictionary.
        /// First() throws if it yields nothing. Any ProductSort other than Code sorts by name.
        /// </summary>
        public ProductGroup GetRootGroup(ProductGroupsDictionary productGroupsDictionary, ProductSort productSort)
        {
            return GetList(productSort == ProductSort.Code ? SELECT_PRODUCTS_SORTED_BY_CODE : SELECT_PRODUCTS_SORTED_BY_NAME,
                                productGroupHierarchyExtractor, productGroupsDictionary).First();
        }

        /// <summary>
        /// Same as GetRootGroup but limited to enabled products.
        /// </summary>
        public ProductGroup GetRootGroupWithEnabledProducts(ProductGroupsDictionary productGroupsDictionary, ProductSort productSort)
        {
            return GetList(productSort == ProductSort.Code ? SELECT_POS_PRODUCTS_SORTED_BY_CODE : SELECT_POS_PRODUCTS_SORTED_BY_NAME,
                                productGroupHierarchyExtractor, productGroupsDictionary).First();
        }

        /// <summary>
        /// Inserts one product with its taxes, barcodes and comments in a single transaction. The
        /// value compared with zero is the new product Id returned by InsertProductInternal, so the
        /// result is true whenever that identity is positive. On any exception the transaction is
        /// rolled back and the exception is rethrown.
        /// </summary>
        public override bool Insert(Product product)
        {
            using (var connector = new Connector())
            {
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            int rowsAffected = InsertProductInternal(product, connector, transaction);

                            transaction.Commit();

                            return rowsAffected > 0;
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();

                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs UpdateProductInternal in its own transaction, committing on success. On failure it
        /// rolls back and rethrows, so the product row and its child rows change together or not at
        /// all.
        /// </summary>
        public void Update(Product product)
        {
            var existingBarcodes = GetBarcodes(product.Id);

            using (var connector = new Connector())
            {
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            UpdateProductInternal(product, connector, transaction);

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();

                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next numeric code as a string, for example "41" when the highest numeric
        /// code is 40.
        /// </summary>
        public string GetNextCode()
        {
            return Get<int>(GET_NEXT_CODE).ToString();
        }

        /// <summary>
        /// Returns null when no product has that Id. Otherwise the extractor builds the product
        /// from its joined rows.
        /// </summary>
        public override Product GetById(object id)
        {
            return GetList(SELECT_PRODUCT_BY_ID, QueryParameter.Single("id", id), productExtractor).FirstOrDefault();
        }

        /// <summary>
        /// Maps the rows of SELECT_FISCAL_PRODUCTS, which list only products missing from
        /// FiscalItem or differing from it.
        /// </summary>
        public IEnumerable<Product> GetFiscalProducts()
        {
            return GetList(SELECT_FISCAL_PRODUCTS, fiscalProductRowMapper);
        }

        /// <summary>
        /// Removes every FiscalItem row.
        /// </summary>
        public void DeleteFiscalItems()
        {
            Execute(DELETE_FISCAL_ITEMS);
        }

        /// <summary>
        /// Records a product in FiscalItem by deleting any row for its PLU and inserting a fresh
        /// one. TaxCode comes from the first tax, or NULL when the product has none. The two
        /// statements are issued as separate calls with no shared transaction.
        /// </summary>
        public void InsertFiscalItem(Product product)
        {
            Execute(DELETE_FISCAL_ITEM, QueryParameter.Single("PLU", product.PLU));
            Execute(INSERT_FISCAL_ITEM, new QueryParameter("PLU", product.PLU),
                                        new QueryParameter("Name", product.Name),
                                        new QueryParameter("TaxCode",
                                        product.Taxes.FirstOrDefault()?.Code));
        }

        public void DeleteFiscalItem(Product product)
        {
            Execute(DELETE_FISCAL_ITEM, QueryParameter.Single("PLU", product.PLU));
        }

        /// <summary>
        /// Returns null when no product has the code.
        /// </summary>
        public Product GetByCode(string code)
        {
            return GetList(SELECT_PRODUCT_BY_CODE, QueryParameter.Single("code", code), productExtractor).FirstOrDefault();
        }

        /// <summary>
        /// Imports a flat product list in one transaction. Each product is matched to a stored
        /// product by code, or by name when the code is empty or not found. Matches are updated
        /// with UPDATE_CSV_PRODUCT, and their taxes and barcodes are synced, while stored comments
        /// stay as they are. Unmatched products are inserted with a new PLU. Any failure rolls back
        /// the whole list, so the counts are only returned after a full commit.
        /// </summary>
        public ProductsImportResult Import(IEnumerable<Product> products)
        {
            var productsImportResult = new ProductsImportResult();

            // The maximum rank is read once, before the transaction, and is not advanced during
            // the loop.
            var rank = GetMaxRank();

            using (var connector = new Connector())
            {
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        logger.Debug("Importing products.");

                        // Tracks the product in progress so the error log can name it.
                        Product actualProduct = null;

                        try
                        {
                            foreach (var product in products)
                            {
                                actualProduct = product;

                                int? existingProductId = default;

                                logger.Debug("Attempting to find existing product to update.");

                                if (!string.IsNullOrEmpty(product.Code))
                                {
                                    logger.Debug("Search product by code. Product code: " + product.Code);

                                    existingProductId = connector.SelectValue<int?>(SELECT_PRODUCT_ID_BY_CODE,
                                                            QueryParameter.Single("Code", product.Code),
                                                            default,
                                                            transaction);
                                }

                                // The name search also runs when a code was given but not found.
                                // For example, code "X1" missing and name "Milk" stored means
                                // Milk's row is updated and its Code becomes "X1".
                                if (!existingProductId.HasValue)
                                {
                                    logger.Debug("Product code not found. Search product by name. Product name: " + product.Name);

                                    existingProductId = connector.SelectValue<int?>(SELECT_PRODUCT_ID_BY_NAME,
                                                             QueryParameter.Single("Name", product.Name),
                                                             default,
                                                             transaction);
                                }

                                if (existingProductId.HasValue)
                                {
                                    logger.Debug("Existing product found. Updating product.");
                                    product.Id = existingProductId.Value;

                                    // An imported product with no group keeps the group already
                                    // stored on the matched row. If that stored group is NULL, the
                                    // product stays without a group.
                                    if (product.Group == null)
                                    {
                                        var productGroupId = connector.SelectValue<object>(SELECT_PRODUCT_GROUP_ID,
                                                                        QueryParameter.Single("Id", existingProductId.Value),
                                                                        default,
                                                                        transaction);

                                        if (productGroupId != null)
                                        {
                                            product.Group = new ProductGroup { Id = productGroupId };
                                        }
                                    }

                                    var queryArguments = GetQueryArguments(product);
                                    queryArguments.Add(new QueryParameter("Id", product.Id));

                                    connector.Execute(UPDATE_CSV_PRODUCT, queryArguments, transaction);

                                    // ToList reads the stored barcodes before AddBarcodes starts
                                    // deleting, and it also allows the list to be enumerated more
                                    // than once.
                                    var existingBarcodes = connector.Select(SELECT_BARCODES_BY_PRODUCT_ID,
                                                                            QueryParameter.Single("ProductId", product.Id),
                                                                            barcodeRowMapper,
                                                                            transaction).ToList();

                                    AddProductTax(product, connector, transaction);
                                    AddBarcodes(product, connector, transaction, existingBarcodes);

                                    productsImportResult.NumberOfUpdatedProducts++;
                                }
                                else
                                {
                                    logger.Debug("Existing product not found. Inserting new product.");

                                    product.PLU = connector.SelectValue<int>(GET_NEXT_PLU, default, default, transaction);

                                    // With stored ranks, every product inserted by this import
                                    // gets the same rank, max + 1. For example, a max of 5 gives
                                    // each one rank 6. When the max is 0, the product's own Rank
                                    // is kept.
                                    if (rank > 0)
                                    {
                                        product.Rank = rank + 1;
                                    }

                                    var queryArguments = GetQueryArguments(product);
                                    queryArguments.Add(new QueryParameter("PLU", product.PLU));
                                    queryArguments.Add(new QueryParameter("Rank", product.Rank));
                                    // LastPurchasePrice starts equal to Cost on insert.
                                    queryArguments.Add(new QueryParameter("LastPurchasePrice", product.Cost));

                                    var productId = connector.SelectValue<int>(INSERT_PRODUCT, queryArguments, default, transaction);
                                    product.Id = productId;

                                    AddProductTax(product, connector, transaction);
                                    // No existing list is passed, so every barcode with Id 0 is
                                    // inserted and nothing is deleted.
                                    AddBarcodes(product, connector, transaction);

                                    productsImportResult.NumberOfCreatedProducts++;
                                }
                            }

                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            logger.Error($"Error importing product \"{actualProduct?.Name}\"", e);

                            // A failed rollback is logged but not thrown, so the original
                            // exception is the one that propagates.
                            try
                            {
                                transaction.Rollback();
                            }
                            catch (Exception exc)
                            {
                                logger.Error("Error occured while trying to rollback transaction", exc);
                            }

                            throw;
                        }
                    }
                }
            }

            return productsImportResult;
        }

        /// <summary>
        /// Imports the items under group, but not group itself, in one transaction. It returns true
        /// after commit. Every failure is rethrown after a rollback attempt, so false is never
        /// returned.
        /// </summary>
        public bool Import(ProductGroup group)
        {
            using (var connector = new Connector())
            {
                using (var connection = new SqlConnection(Connector.ConnectionString))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        logger.Debug("Importing products hierarchy.");

                        try
                        {
                            foreach (var item in group.Items)
                            {
                                ImportItem(item, connector, transaction);
                            }

                            transaction.Commit();

                            return true;
                        }
                        catch (Exception exc)
                        {
                            logger.Error(exc);

                            try
                            {
                                transaction.Rollback();
                            }
                            catch (Exception e)
                            {
                                logger.Error("Error occured while trying to rollback transaction", e);
                            }

                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id as object so it can be handed back to object-typed lookups such as
        /// GetById.
        /// </summary>
        public object GetIdByBarcode(object barcode)
        {
            return Get<int?>(SELECT_PRODUCT_ID_BY_BARCODE, QueryParameter.Single("Barcode", barcode));
        }

        public object GetIdByCode(string code)
        {
            return Get<int?>(SELECT_PRODUCT_ID_BY_CODE, QueryParameter.Single("Code", code));
        }

        public object GetIdByName(string name)
        {
            return Get<int?>(SELECT_PRODUCT_ID_BY_NAME, QueryParameter.Single("Name", name));
        }

        /// <summary>
        /// Converts the numeric identity value to int. See GET_LAST_PRODUCT_ID for its session-wide
        /// meaning.
        /// </summary>
        public int GetLastProductId()
        {
            return Convert.ToInt32(Get<object>(GET_LAST_PRODUCT_ID));
        }

        /// <summary>
        /// The query returns 1 or 0, which converts to true or false.
        /// </summary>
        public bool HasProducts()
        {
            return Convert.ToBoolean(Get<int>(PRODUCTS_EXISTS));
        }

        /// <summary>
        /// Moves a product to another group without touching any other column.
        /// </summary>
        public void UpdateProductGroup(Product product, ProductGroup productGroup)
        {
            Execute(UPDATE_PARENT_GROUP, new QueryParameter("Id", product.Id), new QueryParameter("ProductGroupId", productGroup.Id));
        }

        public IEnumerable<Product> GetProductsByGroupId(object groupId)
        {
            return GetList(SELECT_BY_GROUP_ID, QueryParameter.Single("Id", groupId), productExtractor);
        }

        /// <summary>
        /// Unlike GetQueryArguments, this passes Color as given, with no "Transparent" fallback.
        /// </summary>
        public void SetColorAndImage(Product item)
        {
            Execute(UPDATE_IMAGE_AND_COLOR, new QueryParameter("Id", item.Id), new ImageQueryParameter("Image", item.Image), new QueryParameter("Color", item.Color));
        }

        /// <summary>
        /// Writes cost, price and markup only. Markup is stored as given and is not recomputed from
        /// cost and price.
        /// </summary>
        public void UpdatePricesAndMarkup(Product product)
        {
            Execute(UPDATE_PRICES_AND_MARKUP, new QueryParameter("Id", product.Id),
                                              new QueryParameter("CostPrice", product.Cost),
                                              new QueryParameter("Price", product.Price),
                                              new QueryParameter("Markup", product.Markup));
        }

        /// <summary>
        /// Sets only LastPurchasePrice for the product Id.
        /// </summary>
        public void UpdateLastPurchasePrice(object id, decimal price)
        {
            Execute(UPDATE_LAST_PURCHASE_PRICE, new QueryParameter("Id", id),
                                               new QueryParameter("LastPurchasePrice", price));
        }

        /// <summary>
        /// Affects every product linked to oldTax.
        /// </summary>
        public void ReplaceTax(Tax oldTax, Tax newTax)
        {
            Execute(REPLACE_TAX, new QueryParameter("OldTaxId", oldTax.Id), new QueryParameter("NewTaxId", newTax.Id));
        }

        /// <summary>
        /// Sets the rank used first in the sorted queries.
        /// </summary>
        public void SetProductRank(object productId, int rank)
        {
            Execute(SET_RANK, new QueryParameter("Id", productId), new QueryParameter("Rank", rank));
        }

        /// <summary>
        /// Also read by Import to rank newly inserted products.
        /// </summary>
        public int GetMaxRank()
        {
            return Get<int>(GET_MAX_RANK);
        }

        /// <summary>
        /// Zeroes every product's rank. After this, the sorted queries order only by name or code.
        /// </summary>
        public void ResetRank()
        {
            base.Execute(RESET_RANK);
        }

        #region Local methods

        /// <summary>
        /// Inserts the product row and its child rows within the caller's transaction. PLU is
        /// always replaced with the next free PLU. Rank is taken from the product, and
        /// LastPurchasePrice is seeded from Cost. The new Id is written back to the product before
        /// the child rows are added, because they reference it. Returns the new Id.
        /// </summary>
        private static int InsertProductInternal(Product product, Connector connector, SqlTransaction transaction)
        {
            product.PLU = connector.SelectValue<int>(GET_NEXT_PLU, default, default, transaction);

            var queryArguments = GetQueryArguments(product);
            queryArguments.Add(new QueryParameter("PLU", product.PLU));
            queryArguments.Add(new QueryParameter("Rank", product.Rank));
            queryArguments.Add(new QueryParameter("LastPurchasePrice", product.Cost));

            int productId = connector.SelectValue<int>(INSERT_PRODUCT, queryArguments, default, transaction);

            product.Id = productId;

            AddProductTax(product, connector, transaction);
            AddBarcodes(product, connector, transaction);
            AddComments(product, connector, transaction);

            return productId;
        }

        /// <summary>
        /// Updates an existing product within the caller's transaction. It reads the stored
        /// barcodes before changing anything, then rewrites the row with UPDATE_PRODUCT, which
        /// keeps PLU, Rank and LastPurchasePrice. Finally it replaces taxes and comments and syncs
        /// barcodes against the stored list, so barcodes removed from the product are deleted.
        /// </summary>
        private static void UpdateProductInternal(Product product, Connector connector, SqlTransaction transaction)
        {
            var existingBarcodes = connector.Select(SELECT_BARCODES_BY_PRODUCT_ID,
                                                      QueryParameter.Single("ProductId", product.Id),
                                                      barcodeRowMapper,
                                                      transaction);

            var queryArguments = GetQueryArguments(product);

            queryArguments.Add(new QueryParameter("Id", product.Id));

            connector.Execute(UPDATE_PRODUCT, queryArguments, transaction);

            AddProductTax(product, connector, transaction);
            AddBarcodes(product, connector, transaction, existingBarcodes);
            AddComments(product, connector, transaction);
        }
        #endregion
    }
}
