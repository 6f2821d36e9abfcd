/*
 * Stores products in SQLite with their tax, barcode and comment rows, and keeps the FiscalItem
 * table of items programmed into the fiscal printer. Reads go through one wide joined select from
 * which the extractors build products or a group tree, so one product can span several rows.
 * Insert and Update each run inside one TransactionHelper.Run, writing the product row first and
 * then rewriting its taxes, barcodes and comments against product.Id. Both Import methods reuse
 * these steps in one transaction. Rank, prices, image and group are changed by separate single
 * statements.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Products with their taxes, barcodes and comments, and the items programmed into the fiscal
    /// printer.
    /// </summary>
    public class ProductRepository : DataRepository<Product>
    {
        /// <summary>
        /// One row per tax, barcode and comment of a product; column order is the read order of
        /// <see cref="ProductExtractor"/>.
        /// </summary>
        private static readonly string SELECT_ALL = @"SELECT P.Id, P.ProductGroupId, P.Name, P.Code, P.PLU, P.Price, P.IsTaxInclusivePrice, P.MeasurementUnit, P.IsPriceChangeAllowed, P.IsService,
                                                             P.IsUsingDefaultQuantity, Tax.Id, Tax.Rate, Tax.Code, Tax.Name, Tax.IsFixed, Tax.IsTaxOnTotal, P.IsEnabled, P.Description, P.Cost,
                                                             P.Markup, P.DateCreated, P.DateUpdated, BC.Id, BC.Value, P.Image, P.Color, PC.Comment, P.AgeRestriction, P.LastPurchasePrice, P.Rank
                                                      FROM   Product P
                                                             LEFT JOIN ProductTax PT ON P.Id = PT.ProductId
                                                             LEFT JOIN Tax ON Tax.Id = PT.TaxId
                                                             LEFT JOIN Barcode BC ON BC.ProductId = P.Id
                                                             LEFT JOIN ProductComment PC ON PC.ProductId = P.Id";

        /// <summary>
        /// Rank sorts first and the name or code only breaks ties. With every rank at 0, as after
        /// ResetRank, the order is plain name or code order.
        /// </summary>
        private static readonly string SELECT_POS_PRODUCTS_SORTED_BY_NAME = SELECT_ALL + " WHERE P.IsEnabled=1 ORDER BY P.Rank, P.Name";
        private static readonly string SELECT_POS_PRODUCTS_SORTED_BY_CODE = SELECT_ALL + " WHERE P.IsEnabled=1 ORDER BY P.Rank, P.Code";
        /// <summary>
        /// Same sorting as above, without the IsEnabled filter.
        /// </summary>
        private static readonly string SELECT_PRODUCTS_SORTED_BY_NAME = SELECT_ALL + " ORDER BY P.Rank, P.Name";
        private static readonly string SELECT_PRODUCTS_SORTED_BY_CODE = SELECT_ALL + " ORDER BY P.Rank, P.Code";
        /// <summary>
        /// Can yield several rows for one product, so callers take the product the extractor builds
        /// rather than a single row.
        /// </summary>
        private static readonly string SELECT_PRODUCT_BY_ID = SELECT_ALL + " WHERE P.Id=:Id";
        private static readonly string SELECT_PRODUCT_BY_CODE = SELECT_ALL + " WHERE P.Code=:Code";
        private static readonly string SELECT_BY_GROUP_ID = SELECT_ALL + " WHERE P.ProductGroupId=:Id";

        /// <summary>
        /// DateCreated and DateUpdated both take :DateUpdated, so a new product starts with equal
        /// dates.
        /// </summary>
        private static readonly string INSERT_PRODUCT = @"INSERT INTO Product (ProductGroupId, Name, Code, PLU, Price, IsTaxInclusivePrice, MeasurementUnit, IsPriceChangeAllowed, IsService, IsUsingDefaultQuantity,
                                                                                IsEnabled, AgeRestriction, Description, Cost, LastPurchasePrice, Markup, Image, Color, Rank, DateCreated, DateUpdated)
                                                          VALUES (:ProductGroupId, :Name, :Code, :PLU, :Price, :IsTaxInclusivePrice, :MeasurementUnit, :IsPriceChangeAllowed, :IsService, :IsUsingDefaultQuantity,
                                                                  :IsEnabled, :AgeRestriction, :Description, :Cost, :LastPurchasePrice, :Markup, :Image, :Color, :Rank, :DateUpdated, :DateUpdated)";

        /// <summary>
        /// PLU, Rank, LastPurchasePrice and DateCreated are absent from the SET, so an edit keeps
        /// the PLU that fiscal items are keyed by.
        /// </summary>
        private static readonly string UPDATE_PRODUCT = @"UPDATE Product SET ProductGroupId=:ProductGroupId, Name=:Name, Code=:Code, Price=:Price, IsTaxInclusivePrice=:IsTaxInclusivePrice, MeasurementUnit=:MeasurementUnit,
                                                                 IsPriceChangeAllowed=:IsPriceChangeAllowed, IsService=:IsService, IsEnabled=:IsEnabled, IsUsingDefaultQuantity=:IsUsingDefaultQuantity,
                                                                 Description=:Description, Cost=:Cost, Markup=:Markup, Image=:Image, Color=:Color, AgeRestriction=:AgeRestriction, DateUpdated=:DateUpdated
                                                          WHERE Id=:Id";

        /// <summary>
        /// An import leaves image, color, age restriction and rank of an existing product as they
        /// are.
        /// </summary>
        private static readonly string UPDATE_CSV_PRODUCT = @"UPDATE Product SET ProductGroupId=:ProductGroupId, Name=:Name, Code=:Code, MeasurementUnit=:MeasurementUnit, Cost=:Cost, Markup=:Markup, Price=:Price,
                                                                     IsTaxInclusivePrice=:IsTaxInclusivePrice, IsEnabled=:IsEnabled, IsService=:IsService, IsPriceChangeAllowed=:IsPriceChangeAllowed,
                                                                     IsUsingDefaultQuantity=:IsUsingDefaultQuantity, Description=:Description, DateUpdated=:DateUpdated
                                                              WHERE Id=:Id";

        /// <summary>
        /// Reads the counter SQLite keeps in sqlite_sequence for the Product table, rather than
        /// MAX(Id).
        /// </summary>
        private static readonly string GET_LAST_PRODUCT_ID = "SELECT seq FROM sqlite_sequence WHERE name='Product'";

        /// <summary>
        /// Clears the PLU's fiscal item before InsertFiscalItem writes it anew, or on its own
        /// through DeleteFiscalItem.
        /// </summary>
        private static readonly string DELETE_FISCAL_ITEM = "DELETE FROM FiscalItem WHERE PLU=:PLU";
        /// <summary>
        /// Clears every fiscal item; afterwards SELECT_FISCAL_PRODUCTS lists every enabled, priced
        /// product with a tax again.
        /// </summary>
        private static readonly string DELETE_FISCAL_ITEMS = "DELETE FROM FiscalItem";
        private static readonly string INSERT_FISCAL_ITEM = "INSERT INTO FiscalItem (PLU, Name, TaxCode) VALUES (:PLU, :Name, :TaxCode)";

        /// <summary>
        /// Enabled, priced products that are not yet programmed into the fiscal printer, or whose
        /// name or tax code changed since.
        /// </summary>
        private static readonly string SELECT_FISCAL_PRODUCTS = @"SELECT P.PLU, P.Name, T.Code, P.Price
                                                                  FROM   Product P INNER JOIN ProductTax PT ON PT.ProductId = P.Id INNER JOIN Tax T ON PT.TaxId = T.Id
                                                                  WHERE  P.IsEnabled = 1 AND P.Price > 0 AND P.PLU NOT IN (SELECT PLU FROM FiscalItem)
                                                                  UNION ALL
                                                                  SELECT P.PLU, P.Name, T.Code, P.Price
                                                                  FROM   Product P INNER JOIN ProductTax PT ON PT.ProductId = P.Id INNER JOIN Tax T ON PT.TaxId = T.Id INNER JOIN FiscalItem F ON P.PLU = F.PLU
                                                                  WHERE  P.IsEnabled = 1 AND P.Price > 0 AND (P.Name <> F.Name OR T.Code <> F.TaxCode)";

        /// <summary>
        /// Max plus one over all products, disabled ones included. PLUs 1, 2 and 5 give 6, and an
        /// empty table gives 1 through IFNULL.
        /// </summary>
        private static readonly string GET_NEXT_PLU = "SELECT IFNULL(MAX(PLU) + 1, 1) FROM Product";

        /// <summary>
        /// One above the highest code made of digits only, or 1.
        /// </summary>
        private static readonly string GET_NEXT_CODE = "SELECT IFNULL(MAX(CAST(Code AS INTEGER)) + 1, 1) FROM Product WHERE Code <> '' AND Code NOT GLOB '*[^0-9]*'";

        /// <summary>
        /// LIMIT 1 makes the lookup return one Id even when several products share the code; the
        /// name lookup below does the same.
        /// </summary>
        private static readonly string SELECT_PRODUCT_ID_BY_CODE = "SELECT Id FROM Product WHERE Code=:Code LIMIT 1";
        private static readonly string SELECT_PRODUCT_ID_BY_NAME = "SELECT Id FROM Product WHERE Name=:Name LIMIT 1";
        private static readonly string SELECT_PRODUCT_ID_BY_BARCODE = "SELECT ProductId FROM Barcode WHERE Value=:Barcode";
        private static readonly string SELECT_PRODUCT_GROUP_ID = "SELECT ProductGroupId FROM Product WHERE Id=:Id";
        /// <summary>
        /// Aliased to Name for the MeasurementUnit objects built by Connector.Select; blank and
        /// null units are left out.
        /// </summary>
        private static readonly string SELECT_MEASUREMENT_UNITS = "SELECT DISTINCT MeasurementUnit AS Name FROM Product WHERE MeasurementUnit IS NOT NULL AND MeasurementUnit <> '' ORDER BY MeasurementUnit";

        private static readonly string SELECT_BARCODES_BY_PRODUCT_ID = "SELECT Id, Value FROM Barcode WHERE ProductId=:ProductId";
        private static readonly string DELETE_BARCODE_BY_ID = "DELETE FROM Barcode WHERE Id=:Id";
        private static readonly string INSERT_BARCODE = "INSERT INTO Barcode (ProductId, Value) VALUES (:ProductId, :Value)";

        private static readonly string PRODUCTS_EXISTS = "SELECT EXISTS(SELECT 1 FROM Product)";
        /// <summary>
        /// This and the next three single updates leave DateUpdated unchanged.
        /// </summary>
        private static readonly string UPDATE_PARENT_GROUP = "UPDATE Product SET ProductGroupId=:ProductGroupId WHERE Id=:Id";
        private static readonly string UPDATE_IMAGE_AND_COLOR = "UPDATE Product SET Image=:Image, Color=:Color WHERE Id=:Id";
        /// <summary>
        /// The parameter is named CostPrice but sets the Cost column.
        /// </summary>
        private static readonly string UPDATE_PRICES_AND_MARKUP = "UPDATE Product SET Cost=:CostPrice, Price=:Price, Markup=:Markup WHERE Id=:Id";
        private static readonly string UPDATE_LAST_PURCHASE_PRICE = "UPDATE Product SET LastPurchasePrice=:LastPurchasePrice WHERE Id=:Id";

        private static readonly string DELETE_COMMENTS_BY_PRODUCT_ID = "DELETE FROM ProductComment WHERE ProductId=:Id";
        private static readonly string INSERT_COMMENT = "INSERT INTO ProductComment (ProductId, Comment) VALUES (:Id, :Comment)";

        private static readonly string DELETE_TAX_BY_PRODUCT_ID = "DELETE FROM ProductTax WHERE ProductId=:Id";
        private static readonly string INSERT_PRODUCT_TAX = "INSERT INTO ProductTax (ProductId, TaxId) VALUES (:Id, :TaxId)";
        /// <summary>
        /// Moves every product link from the old tax to the new one in one statement; the Tax rows
        /// themselves are not touched.
        /// </summary>
        private static readonly string REPLACE_TAX = "UPDATE ProductTax SET TaxId=:NewTaxId WHERE TaxId=:OldTaxId";

        private static readonly string SET_RANK = "UPDATE Product SET Rank=:Rank WHERE Id=:Id";
        private static readonly string SET_GROUP_RANK = "UPDATE ProductGroup SET Rank=:Rank WHERE Id=:Id";
        /// <summary>
        /// Sets every product's rank to 0. GetMaxRank then reports 0, and Import reads that as no
        /// ranking in use.
        /// </summary>
        private static readonly string RESET_RANK = "UPDATE Product SET Rank=0";
        private static readonly string GET_MAX_RANK = "SELECT IFNULL(MAX(Rank), 0) FROM Product";

        /// <summary>
        /// ProductExtractor is shared by All and the single lookups, and is also wrapped by the
        /// full group tree extractor; the POS tree uses PosProductExtractor instead.
        /// </summary>
        private static readonly ProductExtractor productExtractor = new ProductExtractor();
        private static readonly ProductGroupHierarchyExtractor productGroupHierarchyExtractor = new ProductGroupHierarchyExtractor(productExtractor);
        private static readonly ProductGroupHierarchyExtractor posProductGroupHierarchyExtractor = new ProductGroupHierarchyExtractor(new PosProductExtractor());
        private static readonly FiscalProductRowMapper fiscalProductRowMapper = new FiscalProductRowMapper();
        private static readonly BarcodeRowMapper barcodeRowMapper = new BarcodeRowMapper();

        /// <summary>
        /// Parameters shared by the insert and the updates; callers add Id, PLU, Rank or
        /// LastPurchasePrice.
        /// </summary>
        private static List<SQLiteQueryParameter> GetQueryArguments(Product product)
        {
            // ProductGroupId is null for a product without a group, the unit is stored by its
            // Name, and a null Color is written as Transparent.
            return new List<SQLiteQueryParameter>
            {
                new SQLiteQueryParameter("ProductGroupId", product.Group?.Id),
                new SQLiteQueryParameter("Name", product.Name),
                new SQLiteQueryParameter("Code", product.Code),
                new SQLiteQueryParameter("Price", product.Price),
                new SQLiteQueryParameter("IsTaxInclusivePrice", product.IsTaxInclusivePrice),
                new SQLiteQueryParameter("MeasurementUnit", product.MeasurementUnit?.Name),
                new SQLiteQueryParameter("IsPriceChangeAllowed", product.IsPriceChangeAllowed),
                new SQLiteQueryParameter("IsService", product.IsService),
                new SQLiteQueryParameter("IsUsingDefaultQuantity", product.IsUsingDefaultQuantity),
                new SQLiteQueryParameter("IsEnabled", product.IsEnabled),
                new SQLiteQueryParameter("Description", product.Description),
                new SQLiteQueryParameter("Cost", product.Cost),
                new SQLiteQueryParameter("Markup", product.Markup),
                new SQLiteQueryParameter("Image", product.Image),
                new SQLiteQueryParameter("Color", product.Color ?? "Transparent"),
                new SQLiteQueryParameter("AgeRestriction", product.AgeRestriction),
                new SQLiteQueryParameter("DateUpdated", DateTime.Now)
            };
        }

        /// <summary>
        /// Deletes the stored barcodes the product no longer has, and stored duplicates of one
        /// value, then inserts its new barcodes (those without Id) and sets their Ids.
        /// </summary>
        private static void AddBarcodes(Product product, Connector connector, SQLiteConnection connection, IEnumerable<Barcode> existingBarcodes = null)
        {
            // A null list means a freshly inserted product with nothing stored to compare, so no
            // row is deleted.
            if (existingBarcodes != null)
            {
                // Holds the values already kept, compared ignoring case. Stored barcodes "ab" with
                // Id 1 and "AB" with Id 2 that are both still on the product end with Id 2
                // deleted.
                var kept = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // The || short-circuits, so only barcodes the product still has reach kept.Add.
                // Where is lazy, so each Add happens as the loop reaches that barcode.
                foreach (var barcode in existingBarcodes.Where(x => !product.Barcodes.Contains(x) || !kept.Add(x.Value)))
                {
                    connector.Execute(DELETE_BARCODE_BY_ID, SQLiteQueryParameter.Single("Id", barcode.Id), connection);
                }
            }

            // Only barcodes without Id are new; stored ones keep their rows and Ids.
            foreach (var barcode in product.Barcodes.Where(x => x.Id == null))
            {
                // A new barcode that existingBarcodes.Contains reports as stored is not inserted
                // again, and its Id stays null.
                if (existingBarcodes == null || !existingBarcodes.Contains(barcode))
                {
                    connector.Execute(INSERT_BARCODE, new[] {
                        new SQLiteQueryParameter("ProductId", product.Id),
                        new SQLiteQueryParameter("Value", barcode.Value) }, connection, out long id);

                    barcode.Id = id;
                }
            }
        }

        /// <summary>
        /// Replaces the stored comments with the product's comments.
        /// </summary>
        private static void AddComments(Product product, Connector connector, SQLiteConnection connection)
        {
            // Deleting first lets a product whose comments were all removed end with none.
            connector.Execute(DELETE_COMMENTS_BY_PRODUCT_ID, SQLiteQueryParameter.Single("Id", product.Id), connection);

            if (product.HasComments)
            {
                foreach (string comment in product.Comments)
                {
                    connector.Execute(INSERT_COMMENT, new[] { new SQLiteQueryParameter("Id", product.Id), new SQLiteQueryParameter("Comment", comment) }, connection);
                }
            }
        }

        /// <summary>
        /// Replaces the stored taxes with the product's taxes, which must have Ids.
        /// </summary>
        private static void AddProductTax(Product product, Connector connector, SQLiteConnection connection)
        {
            // Delete-all then insert, so the product's Taxes list must hold the complete set each
            // time.
            connector.Execute(DELETE_TAX_BY_PRODUCT_ID, SQLiteQueryParameter.Single("Id", product.Id), connection);

            foreach (Tax tax in product.Taxes)
            {
                connector.Execute(INSERT_PRODUCT_TAX, new[] { new SQLiteQueryParameter("Id", product.Id), new SQLiteQueryParameter("TaxId", tax.Id) }, connection);
            }
        }

        /// <summary>
        /// Gives the product the next PLU, inserts it with its taxes, barcodes and comments and
        /// sets its Id.
        /// </summary>
        private static long InsertProductInternal(Product product, Connector connector, SQLiteConnection connection)
        {
            // Read on the transaction's connection, so inserts later in the same import see
            // earlier ones. With a highest PLU of 5, two imported products get 6 and 7.
            product.PLU = connector.SelectValue<int>(GET_NEXT_PLU, null, connection);

            var queryArguments = GetQueryArguments(product);
            queryArguments.Add(new SQLiteQueryParameter("PLU", product.PLU));
            queryArguments.Add(new SQLiteQueryParameter("Rank", product.Rank));
            // A new product's last purchase price starts as its cost.
            queryArguments.Add(new SQLiteQueryParameter("LastPurchasePrice", product.Cost));

            connector.Execute(INSERT_PRODUCT, queryArguments, connection, out long productId);

            // Set before the child writes, which all use product.Id as their ProductId.
            product.Id = productId;

            AddProductTax(product, connector, connection);
            // Called without stored barcodes, so every barcode without Id is inserted and given
            // its Id.
            AddBarcodes(product, connector, connection);
            AddComments(product, connector, connection);

            return productId;
        }

        private void UpdateProductInternal(Product product, Connector connector, SQLiteConnection connection)
        {
            // Read before the update so AddBarcodes can compare the stored rows with the product's
            // list; ToList fixes that snapshot before any row is deleted.
            var existingBarcodes = GetBarcodes(product.Id).ToList();

            var queryArguments = GetQueryArguments(product);
            queryArguments.Add(new SQLiteQueryParameter("Id", product.Id));

            connector.Execute(UPDATE_PRODUCT, queryArguments, connection);

            AddProductTax(product, connector, connection);
            AddBarcodes(product, connector, connection, existingBarcodes);
            AddComments(product, connector, connection);
        }

        private IEnumerable<Barcode> GetBarcodes(object productId)
        {
            return GetList(SELECT_BARCODES_BY_PRODUCT_ID, SQLiteQueryParameter.Single("ProductId", productId), barcodeRowMapper);
        }

        /// <summary>
        /// Writes a group before its items, so that they refer to its Id; an item without Id is
        /// inserted, the others updated, and new taxes of a product are inserted first.
        /// </summary>
        private void ImportItem(PosItem item, Connector connector, SQLiteConnection connection)
        {
            // Groups are written and then recursed into; any other item is cast to Product.
            if (item is ProductGroup productGroup)
            {
                if (item.Id == null)
                {
                    ProductGroupHelper.Insert(productGroup, connector, connection);
                }
                else
                {
                    ProductGroupHelper.Update(productGroup, connector, connection);
                }

                foreach (var childItem in productGroup.Items)
                {
                    // Links each child to its parent, so a product's ProductGroupId, taken from
                    // Group?.Id, is the Id the group holds after being written.
                    childItem.Group = productGroup;

                    ImportItem(childItem, connector, connection);
                }
            }
            else
            {
                var product = (Product)item;

                // Taxes without Id are inserted first, so that AddProductTax, which links by tax
                // Id, can refer to them.
                foreach (var tax in product.Taxes.Where(x => x.Id == null))
                {
                    TaxRateHelper.Insert(tax, connector, connection);
                }

                // The Id already on the imported item decides between insert and update; no lookup
                // by code or name happens here.
                if (item.Id == null)
                {
                    InsertProductInternal(product, connector, connection);
                }
                else
                {
                    UpdateProductInternal(product, connector, connection);
                }
            }
        }

        public override IEnumerable<Product> All()
        {
            // No ORDER BY and no IsEnabled filter: every product, in the order the extractor
            // yields it.
            return GetList(SELECT_ALL, productExtractor);
        }

        /// <summary>
        /// The root group of the given group tree, with every product under its group.
        /// </summary>
        public ProductGroup GetRootGroup(ProductGroupsDictionary productGroupsDictionary, ProductSort productSort)
        {
            // ProductSort.Code selects code order after rank, and any other value selects name
            // order. First() throws if the extractor yields no group.
            return GetList(productSort == ProductSort.Code ? SELECT_PRODUCTS_SORTED_BY_CODE : SELECT_PRODUCTS_SORTED_BY_NAME,
                                productGroupHierarchyExtractor, productGroupsDictionary).First();
        }

        public ProductGroup GetRootGroupWithEnabledProducts(ProductGroupsDictionary productGroupsDictionary, ProductSort productSort)
        {
            // Only enabled products reach the tree, built by the POS extractor.
            return GetList(productSort == ProductSort.Code ? SELECT_POS_PRODUCTS_SORTED_BY_CODE : SELECT_POS_PRODUCTS_SORTED_BY_NAME,
                                posProductGroupHierarchyExtractor, productGroupsDictionary).First();
        }

        public override bool Insert(Product product)
        {
            long id = 0;

            // The lambda stores the new Id so it can be checked after the transaction.
            TransactionHelper.Run(DataFile, (connector, connection) => id = InsertProductInternal(product, connector, connection));

            // True when SQLite reported a positive Id for the new product.
            return id > 0;
        }

        public void Update(Product product)
        {
            // Rewrites taxes, barcodes and comments along with the row, so the product must carry
            // complete lists.
            TransactionHelper.Run(DataFile, (connector, connection) => UpdateProductInternal(product, connector, connection));
        }

        public override Product GetById(object id)
        {
            // A product with two taxes, three barcodes and no comments spans six joined rows, so
            // the result comes from the extractor's products. It is null when none match.
            return GetList(SELECT_PRODUCT_BY_ID, SQLiteQueryParameter.Single("Id", id), productExtractor).FirstOrDefault();
        }

        public Product GetByCode(string code)
        {
            // When several products share the code, the first one built is returned.
            return GetList(SELECT_PRODUCT_BY_CODE, SQLiteQueryParameter.Single("Code", code), productExtractor).FirstOrDefault();
        }

        public IEnumerable<Product> GetProductsByGroupId(object groupId)
        {
            return GetList(SELECT_BY_GROUP_ID, SQLiteQueryParameter.Single("Id", groupId), productExtractor);
        }

        public string GetNextCode()
        {
            // Stored codes "7", "12", "A3" and "" give "13", because the non-digit and empty codes
            // are filtered out; "007" would count as 7 after the integer cast.
            return Get<long>(GET_NEXT_CODE).ToString();
        }

        public IEnumerable<MeasurementUnit> GetMeasurementUnits()
        {
            // Opens its own Connector on DataFile, disposed by the using block when the method
            // returns.
            using (var connector = new Connector(DataFile))
            {
                return connector.Select<MeasurementUnit>(SELECT_MEASUREMENT_UNITS);
            }
        }

        public IEnumerable<Product> GetFiscalProducts()
        {
            // Each row carries PLU, name, tax code and price; a product with several taxes comes
            // once per tax.
            return GetList(SELECT_FISCAL_PRODUCTS, fiscalProductRowMapper);
        }

        public void DeleteFiscalItems()
        {
            Execute(DELETE_FISCAL_ITEMS);
        }

        /// <summary>
        /// Replaces the fiscal item of the product's PLU; its first tax gives the tax code.
        /// </summary>
        public void InsertFiscalItem(Product product)
        {
            // The delete runs before the insert, so repeated calls for one PLU leave a single row
            // rather than adding more.
            Execute(new[]
            {
                new PreparedCommand(DELETE_FISCAL_ITEM, SQLiteQueryParameter.Single("PLU", product.PLU)),
                new PreparedCommand(INSERT_FISCAL_ITEM, new[] {
                    new SQLiteQueryParameter("PLU", product.PLU),
                    new SQLiteQueryParameter("Name", product.Name),
                    new SQLiteQueryParameter("TaxCode", product.Taxes.FirstOrDefault()?.Code) })
            });
        }

        public void DeleteFiscalItem(Product product)
        {
            // Removes the fiscal item by PLU, so GetFiscalProducts lists the product again if it
            // is still enabled and priced.
            Execute(DELETE_FISCAL_ITEM, SQLiteQueryParameter.Single("PLU", product.PLU));
        }

        /// <summary>
        /// Updates the product found by code, else by name, and inserts the others with the next
        /// PLU, all in one transaction.
        /// </summary>
        public ProductsImportResult Import(IEnumerable<Product> products)
        {
            // Counts updated and created products; each product goes to exactly one of the two
            // counters.
            var result = new ProductsImportResult();

            // Every new product of the import gets the same rank, after all others.
            var rank = GetMaxRank();

            // All lookups and writes share this connection, so a product inserted earlier in the
            // batch can be matched by a later one with the same code or name.
            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                foreach (var product in products)
                {
                    object existingProductId = null;

                    // An empty code skips straight to the name lookup.
                    if (!string.IsNullOrEmpty(product.Code))
                    {
                        existingProductId = connector.SelectValue<object>(SELECT_PRODUCT_ID_BY_CODE, SQLiteQueryParameter.Single("Code", product.Code), connection);
                    }

                    if (existingProductId == null)
                    {
                        existingProductId = connector.SelectValue<object>(SELECT_PRODUCT_ID_BY_NAME, SQLiteQueryParameter.Single("Name", product.Name), connection);
                    }

                    if (existingProductId != null)
                    {
                        // Any Id the product carried is replaced by the stored one.
                        product.Id = existingProductId;

                        // A product imported without group keeps its stored group.
                        if (product.Group == null)
                        {
                            var productGroupId = connector.SelectValue<object>(SELECT_PRODUCT_GROUP_ID, SQLiteQueryParameter.Single("Id", product.Id), connection);

                            if (productGroupId != null)
                            {
                                // A group holding only the Id is enough, since GetQueryArguments
                                // reads Group?.Id alone.
                                product.Group = new ProductGroup { Id = productGroupId };
                            }
                        }

                        var queryArguments = GetQueryArguments(product);
                        queryArguments.Add(new SQLiteQueryParameter("Id", product.Id));

                        // Unlike Update, an import does not rewrite comments, and the PLU stays.
                        connector.Execute(UPDATE_CSV_PRODUCT, queryArguments, connection);

                        AddProductTax(product, connector, connection);
                        // Stored barcodes are read fresh for each matched product, so duplicates
                        // are deleted and new ones inserted as in Update.
                        AddBarcodes(product, connector, connection, GetBarcodes(product.Id).ToList());

                        result.NumberOfUpdatedProducts++;
                    }
                    else
                    {
                        // When no product has a rank, the imported ones keep their own Rank; with
                        // a highest rank of 4, each new product gets 5.
                        if (rank > 0)
                        {
                            product.Rank = rank + 1;
                        }

                        // Inserted with the next PLU, taxes, barcodes and comments, just as Insert
                        // does.
                        InsertProductInternal(product, connector, connection);

                        result.NumberOfCreatedProducts++;
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Imports the items under the group, not the group itself, in one transaction.
        /// </summary>
        public bool Import(ProductGroup group)
        {
            // The group object itself is not written; only its direct items and, through
            // ImportItem, their descendants.
            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                foreach (var item in group.Items)
                {
                    ImportItem(item, connector, connection);
                }
            });

            // Returns true whenever TransactionHelper.Run returns.
            return true;
        }

        public object GetIdByBarcode(object barcode)
        {
            return Get<object>(SELECT_PRODUCT_ID_BY_BARCODE, SQLiteQueryParameter.Single("Barcode", barcode));
        }

        public object GetIdByCode(string code)
        {
            // The same single-Id lookups that Import uses, run outside a transaction.
            return Get<object>(SELECT_PRODUCT_ID_BY_CODE, SQLiteQueryParameter.Single("Code", code));
        }

        public object GetIdByName(string name)
        {
            return Get<object>(SELECT_PRODUCT_ID_BY_NAME, SQLiteQueryParameter.Single("Name", name));
        }

        /// <summary>
        /// The highest Id ever given to a product, deleted ones included; 0 before the first.
        /// </summary>
        public int GetLastProductId()
        {
            // The seq value is read as long and narrowed to int.
            return Convert.ToInt32(Get<long>(GET_LAST_PRODUCT_ID));
        }

        public bool HasProducts()
        {
            return Get<bool>(PRODUCTS_EXISTS);
        }

        public void UpdateProductGroup(Product product, ProductGroup productGroup)
        {
            Execute(UPDATE_PARENT_GROUP, new SQLiteQueryParameter("Id", product.Id), new SQLiteQueryParameter("ProductGroupId", productGroup.Id));
        }

        public void SetColorAndImage(Product item)
        {
            // Color goes in as given, without the Transparent default that GetQueryArguments
            // applies.
            Execute(UPDATE_IMAGE_AND_COLOR, new SQLiteQueryParameter("Id", item.Id), new SQLiteQueryParameter("Image", item.Image), new SQLiteQueryParameter("Color", item.Color));
        }

        public void UpdatePricesAndMarkup(Product product)
        {
            Execute(UPDATE_PRICES_AND_MARKUP, new SQLiteQueryParameter("Id", product.Id),
                                              new SQLiteQueryParameter("CostPrice", product.Cost),
                                              new SQLiteQueryParameter("Price", product.Price),
                                              new SQLiteQueryParameter("Markup", product.Markup));
        }

        public void UpdateLastPurchasePrice(object id, decimal price)
        {
            // Sets only LastPurchasePrice; cost, price and markup stay.
            Execute(UPDATE_LAST_PURCHASE_PRICE, new SQLiteQueryParameter("Id", id), new SQLiteQueryParameter("LastPurchasePrice", price));
        }

        public void ReplaceTax(Tax oldTax, Tax newTax)
        {
            // Only ProductTax links change; products keep their rows and their other taxes.
            Execute(REPLACE_TAX, new SQLiteQueryParameter("OldTaxId", oldTax.Id), new SQLiteQueryParameter("NewTaxId", newTax.Id));
        }

        public void SetProductRank(object productId, int rank)
        {
            // Rank 0 is what ResetRank writes; higher ranks sort later in every ordered product
            // query.
            Execute(SET_RANK, new SQLiteQueryParameter("Id", productId), new SQLiteQueryParameter("Rank", rank));
        }

        public void SetProductGroupRank(object productGroupId, int rank)
        {
            // Writes to ProductGroup, not Product, by the group's Id.
            Execute(SET_GROUP_RANK, new SQLiteQueryParameter("Id", productGroupId), new SQLiteQueryParameter("Rank", rank));
        }

        public int GetMaxRank()
        {
            // Returns 0 on an empty table through IFNULL, and also when every rank is 0.
            return Get<int>(GET_MAX_RANK);
        }

        public void ResetRank()
        {
            Execute(RESET_RANK);
        }
    }
}
