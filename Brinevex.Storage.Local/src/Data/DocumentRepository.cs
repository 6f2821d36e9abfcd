/*
 * Reads and writes sales and stock documents in a local SQLite file through the inherited
 * DataRepository helpers. The one joined select returns a document as many rows, one per item,
 * item tax and product tax, and DocumentExtractor folds them back into Document objects; payments
 * come from a second query. Insert and Update write the document row, items, item taxes and
 * payments inside TransactionHelper.Run, parents first, and copy each new row Id back onto its
 * object because child rows need it. Item totals after the document discount and non-fixed tax
 * amounts come from TaxHandlerResolver and depend on every item of the document. Shift reports sum
 * payments per user and payment type until ClockOut marks the documents.
 */
using Brinevex.Common.Helpers;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    /// <summary>
    /// Documents with their items, item taxes and payments, and the shift and tax totals read from
    /// them.
    /// </summary>
    public class DocumentRepository : DataRepository<Document>
    {
        /// <summary>
        /// Spliced into the shift report SQL as a literal, so those reports only count payments of
        /// document types in this category.
        /// </summary>
        private const int DOCUMENT_CATEGORY_SALES_ID = 2;

        /// <summary>
        /// Column order is the read order of <see cref="DocumentExtractor"/>; a document comes
        /// back as one row per item, item tax and product tax.
        /// </summary>
        private static readonly string _SELECT_COLUMNS = @"SELECT D.Id, D.Number, D.UserId, C.Id, C.Name, D.OrderNumber, D.Date, D.StockDate, D.Total, D.ReferenceDocumentNumber, D.DateCreated, D.DateUpdated,
                                                                  DI.Id, DI.Quantity, DI.ExpectedQuantity, DI.Discount, DI.PriceBeforeTax, DI.Price,
                                                                  Tax.Id, Tax.Code, Tax.Name, Tax.Rate, Tax.IsFixed, Tax.IsTaxOnTotal,
                                                                  P.Id, P.Name, P.Code, P.IsService, P.IsPriceChangeAllowed, P.IsUsingDefaultQuantity, P.MeasurementUnit, P.PLU,
                                                                  (SELECT GROUP_CONCAT(PT.Name, ', ') FROM Payment PP INNER JOIN PaymentType PT ON PT.Id = PP.PaymentTypeId WHERE PP.DocumentId = D.Id),
                                                                  C.TaxNumber, C.StreetName, C.PostalCode, C.City,
                                                                  DT.Id, DT.Code, DT.Name, DT.StockDirection, DT.EditorType, DT.PrintTemplate,
                                                                  W.Id, W.Name, U.FirstName, U.LastName, DC.Id, DC.Name,
                                                                  D.InternalNote, D.Note, D.DueDate, DI.DiscountType, D.Discount, D.DiscountType, D.DiscountApplyRule, D.PaidStatus,
                                                                  C.Code, C.PhoneNumber, C.Email, DI.ProductCost, P.Price, P.IsTaxInclusivePrice,
                                                                  DT.PriceType, DI.DiscountApplyRule, DC.LanguageKey, DT.LanguageKey, P.LastPurchasePrice,
                                                                  C.AdditionalStreetName, C.BuildingNumber, C.PlotIdentification, C.CitySubdivisionName, C.CountrySubentity,
                                                                  CT.Id, CT.Code, CT.Name, P.Markup,
                                                                  T2.Id, T2.Code, T2.Name, T2.Rate, T2.IsFixed, T2.IsTaxOnTotal
                                                           FROM   Document AS D
                                                                  INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                                  INNER JOIN DocumentCategory DC ON DT.DocumentCategoryId = DC.Id
                                                                  INNER JOIN Warehouse W ON W.Id = D.WarehouseId
                                                                  INNER JOIN User U ON U.Id = D.UserId
                                                                  LEFT JOIN Customer C ON D.CustomerId = C.Id
                                                                  LEFT JOIN DocumentItem DI ON DI.DocumentId = D.Id
                                                                  LEFT JOIN Product P ON P.Id = DI.ProductId
                                                                  LEFT JOIN DocumentItemTax DIT ON DI.Id = DIT.DocumentItemId
                                                                  LEFT JOIN Tax ON Tax.Id = DIT.TaxId
                                                                  LEFT JOIN Country CT ON C.CountryId = CT.Id
                                                                  LEFT JOIN ProductTax PT ON P.Id = PT.ProductId
                                                                  LEFT JOIN Tax T2 ON T2.Id = PT.TaxId ";

        /// <summary>
        /// DateUpdated is bound to :DateCreated, so a new document starts with equal creation and
        /// update times; Number, UserId, OrderNumber, DocumentTypeId and WarehouseId are written
        /// only here.
        /// </summary>
        private static readonly string INSERT_DOCUMENT = @"INSERT INTO Document (Number, UserId, CustomerId, ReferenceDocumentNumber, OrderNumber, Date, DueDate, StockDate, Total, InternalNote, Note, DateCreated, DateUpdated,
                                                                                 DocumentTypeId, WarehouseId, Discount, DiscountType, DiscountApplyRule, PaidStatus)
                                                           VALUES (:Number, :UserId, :CustomerId, :ReferenceDocumentNumber, :OrderNumber, :Date, :DueDate, :StockDate, :Total, :InternalNote, :Note, :DateCreated, :DateCreated,
                                                                   :DocumentTypeId, :WarehouseId, :Discount, :DiscountType, :DiscountApplyRule, :PaidStatus)";
        /// <summary>
        /// Leaves Number, UserId, OrderNumber, DocumentTypeId, WarehouseId and DateCreated as they
        /// were inserted; only the columns of GetDocumentArguments plus DateUpdated change.
        /// </summary>
        private static readonly string UPDATE_DOCUMENT = @"UPDATE Document SET Date=:Date, DueDate=:DueDate, StockDate=:StockDate, CustomerId=:CustomerId, ReferenceDocumentNumber=:ReferenceDocumentNumber, Discount=:Discount,
                                                                  DiscountType=:DiscountType, DiscountApplyRule=:DiscountApplyRule, Total=:Total, Note=:Note, InternalNote=:InternalNote, PaidStatus=:PaidStatus, DateUpdated=:DateUpdated
                                                           WHERE Id=:Id";

        /// <summary>
        /// ProductId and ProductCost are set only on insert, so an item keeps the product and the
        /// product cost it had when first saved.
        /// </summary>
        private static readonly string INSERT_DOCUMENT_ITEM = @"INSERT INTO DocumentItem (DocumentId, ProductId, Quantity, ExpectedQuantity, Discount, DiscountType, DiscountApplyRule, PriceBeforeTax, Price, PriceAfterDiscount,
                                                                                          PriceBeforeTaxAfterDiscount, Total, ProductCost, TotalAfterDocumentDiscount)
                                                                VALUES (:DocumentId, :ProductId, :Quantity, :ExpectedQuantity, :Discount, :DiscountType, :DiscountApplyRule, :PriceBeforeTax, :Price, :PriceAfterDiscount,
                                                                        :PriceBeforeTaxAfterDiscount, :Total, :ProductCost, :TotalAfterDocumentDiscount)";
        /// <summary>
        /// Changes neither the product nor the product cost of the item, only quantities, prices,
        /// discount and totals.
        /// </summary>
        private static readonly string UPDATE_DOCUMENT_ITEM = @"UPDATE DocumentItem SET Quantity=:Quantity, ExpectedQuantity=:ExpectedQuantity, PriceBeforeTax=:PriceBeforeTax, Discount=:Discount, PriceBeforeTaxAfterDiscount=:PriceBeforeTaxAfterDiscount,
                                                                       DiscountType=:DiscountType, DiscountApplyRule=:DiscountApplyRule, Price=:Price, PriceAfterDiscount=:PriceAfterDiscount, Total=:Total,
                                                                       TotalAfterDocumentDiscount=:TotalAfterDocumentDiscount
                                                                WHERE Id=:Id";
        /// <summary>
        /// Runs only after DELETE_DOCUMENT_ITEM_TAXES for the same Id, so no tax row is left
        /// pointing at a removed item.
        /// </summary>
        private static readonly string DELETE_DOCUMENT_ITEM = "DELETE FROM DocumentItem WHERE Id=:Id";
        /// <summary>
        /// Used by Update to learn which stored items the edited document no longer holds.
        /// </summary>
        private static readonly string SELECT_ITEM_IDS_BY_DOCUMENT_ID = "SELECT Id FROM DocumentItem WHERE DocumentId=:DocumentId";
        /// <summary>
        /// The :Id parameter is the document item's Id, not the tax row's.
        /// </summary>
        private static readonly string INSERT_DOCUMENT_ITEM_TAX = "INSERT INTO DocumentItemTax (DocumentItemId, TaxId, Amount) VALUES (:Id, :TaxId, :Amount)";
        private static readonly string DELETE_DOCUMENT_ITEM_TAXES = "DELETE FROM DocumentItemTax WHERE DocumentItemId=:Id";

        private static readonly string INSERT_PAYMENT = "INSERT INTO Payment (DocumentId, PaymentTypeId, Amount, Date, UserId, DateCreated) VALUES (:DocumentId, :PaymentTypeId, :Amount, :Date, :UserId, :DateCreated)";
        /// <summary>
        /// The payment keeps its document, user and creation time; only type, amount and date
        /// change.
        /// </summary>
        private static readonly string UPDATE_PAYMENT = "UPDATE Payment SET PaymentTypeId=:PaymentTypeId, Amount=:Amount, Date=:Date WHERE Id=:Id";
        private static readonly string DELETE_PAYMENT = "DELETE FROM Payment WHERE Id=:Id";
        /// <summary>
        /// Column order is the read order of PaymentRowMapper.
        /// </summary>
        private static readonly string SELECT_PAYMENTS_BY_DOCUMENT_ID = "SELECT P.Id, PT.Id, PT.Name, PT.MarkAsPaid, P.Amount, P.Date, PT.OpenCashDrawer FROM Payment P INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId WHERE P.DocumentId = :DocumentId";

        /// <summary>
        /// A filter whose value is null (or PaidStatus None) is off.
        /// </summary>
        private static readonly string SEARCH_DOCUMENTS = _SELECT_COLUMNS + @"
                                                           WHERE (:CustomerId IS NULL OR D.CustomerId=:CustomerId)
                                                             AND (:DocumentNumber IS NULL OR D.Number=:DocumentNumber)
                                                             AND (:ReferenceDocumentNumber IS NULL OR D.ReferenceDocumentNumber=:ReferenceDocumentNumber)
                                                             AND (:DocumentTypeId IS NULL OR D.DocumentTypeId=:DocumentTypeId)
                                                             AND (:DocumentCategoryId IS NULL OR DC.Id=:DocumentCategoryId)
                                                             AND (:UserId IS NULL OR D.UserId=:UserId)
                                                             AND (:PaidStatus = 0 OR D.PaidStatus=:PaidStatus)
                                                             AND (:Start IS NULL OR (D.Date >= :Start AND D.Date <= :End))
                                                             AND (:ProductId IS NULL OR D.Id IN (SELECT DocumentId FROM DocumentItem WHERE ProductId=:ProductId))
                                                           ORDER BY D.Date, D.StockDate";

        /// <summary>
        /// Still yields one row per item, item tax and product tax; the extractor merges them into
        /// the single document.
        /// </summary>
        private static readonly string GET_DOCUMENT_BY_ID = _SELECT_COLUMNS + " WHERE D.Id=:Id";
        /// <summary>
        /// Changes only the customer, without touching DateUpdated.
        /// </summary>
        private static readonly string SET_CUSTOMER = "UPDATE Document SET CustomerId=:CustomerId WHERE Id=:Id";
        /// <summary>
        /// Unlike SET_CUSTOMER this also stamps DateUpdated.
        /// </summary>
        private static readonly string UPDATE_PAID_STATUS = "UPDATE Document SET PaidStatus=:Status, DateUpdated=:DateUpdated WHERE Id=:Id";

        /// <summary>
        /// Payments per user and payment type; payments of documents that bring stock in (refunds)
        /// count negative.
        /// </summary>
        private static readonly string _SELECT_SHIFT_REPORTS_COLUMNS = @"SELECT U.Id, U.FirstName, U.LastName, PT.Id, PT.Name, SUM(CASE WHEN DT.StockDirection=1 THEN -P.Amount ELSE P.Amount END)
                                                                         FROM   User U
                                                                                INNER JOIN Document D ON D.UserId = U.Id
                                                                                INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                INNER JOIN Payment P ON P.DocumentId = D.Id
                                                                                INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId
                                                                         WHERE  DT.DocumentCategoryId = " + DOCUMENT_CATEGORY_SALES_ID + " AND DT.StockDirection <> 0 ";
        /// <summary>
        /// Ordering by user Id keeps all rows of one user next to each other, payment types sorted
        /// by name within it.
        /// </summary>
        private static readonly string _GROUP_BY_SHIFT_REPORTS = " GROUP BY U.Id, U.FirstName, U.LastName, PT.Id, PT.Name ORDER BY U.Id, PT.Name";

        /// <summary>
        /// Counts only documents not yet clocked out, so the report covers the user's current
        /// shift; e.g. a cash sale of 100 and a cash refund of 30 give one cash row of 70.
        /// </summary>
        private static readonly string SELECT_SHIFT_REPORT_BY_USER_ID = _SELECT_SHIFT_REPORTS_COLUMNS + " AND D.IsClockedOut = 0 AND D.UserId=:UserId" + _GROUP_BY_SHIFT_REPORTS;
        private static readonly string SELECT_SHIFT_REPORTS = _SELECT_SHIFT_REPORTS_COLUMNS + " AND D.IsClockedOut = 0" + _GROUP_BY_SHIFT_REPORTS;
        /// <summary>
        /// Half-open range from midnight of the day up to, not including, the next midnight;
        /// clocked-out documents count here too, unlike the two queries above.
        /// </summary>
        private static readonly string SELECT_SHIFT_REPORTS_BY_DATE = _SELECT_SHIFT_REPORTS_COLUMNS + " AND D.Date >= :Date AND D.Date < :NextDate" + _GROUP_BY_SHIFT_REPORTS;

        /// <summary>
        /// Only rows still at IsClockedOut=0 are touched, so clocking out the same users twice
        /// changes nothing the second time.
        /// </summary>
        private static readonly string CLOCK_OUT_USERS = "UPDATE Document SET IsClockedOut=1 WHERE IsClockedOut=0 AND UserId IN (:Ids)";

        private static readonly string GET_LAST_DOCUMENT_ID = "SELECT seq FROM sqlite_sequence WHERE name='Document'";
        /// <summary>
        /// The year is taken from the document's Date, not from DateCreated, so a document dated
        /// into another year counts for that year.
        /// </summary>
        private static readonly string GET_LAST_DOCUMENT_ID_BY_DOCUMENT_TYPE_AND_YEAR = "SELECT MAX(Id) FROM Document WHERE DocumentTypeId=:DocumentTypeId AND CAST(strftime('%Y', Date) AS INTEGER)=:Year";
        private static readonly string GET_NUMBER_OF_INVENTORY_COUNTS = "SELECT COUNT(*) FROM Document WHERE DocumentTypeId=3";
        /// <summary>
        /// MAX(D.Date) per product; a product that appears in no document of type Id 1 gets no row
        /// at all rather than a null date.
        /// </summary>
        private static readonly string SELECT_LAST_PURCHASE_DATES = "SELECT DI.ProductId, MAX(D.Date) FROM Document D INNER JOIN DocumentItem DI ON D.Id = DI.DocumentId WHERE D.DocumentTypeId = 1 AND DI.ProductId IN (:Ids) GROUP BY DI.ProductId";
        /// <summary>
        /// EXISTS yields 0 or 1, read back as a bool.
        /// </summary>
        private static readonly string TAX_EXISTS_IN_DOCUMENTS = "SELECT EXISTS(SELECT 1 FROM DocumentItemTax WHERE TaxId=:Id)";

        /// <summary>
        /// One row per tax summed over all items of the document; a tax used on three items with
        /// amounts 2, 3 and 5 gives one row of 10.
        /// </summary>
        private static readonly string GET_DOCUMENT_TAX_AMOUNTS = @"SELECT T.Id, T.Code, T.Name, T.Rate, T.IsFixed, T.IsTaxOnTotal, SUM(DIT.Amount) AS Amount
                                                                    FROM   DocumentItem AS DI INNER JOIN DocumentItemTax AS DIT ON DIT.DocumentItemId = DI.Id INNER JOIN Tax AS T ON T.Id = DIT.TaxId
                                                                    WHERE  DI.DocumentId = :Id
                                                                    GROUP BY T.Id, T.Code, T.Name, T.Rate, T.IsFixed, T.IsTaxOnTotal";

        /// <summary>
        /// Reaches every payment still without a Z report, of all users and documents, not only
        /// those of one shift.
        /// </summary>
        private static readonly string CLOSE_OPEN_PAYMENTS = "UPDATE Payment SET ZReportId = :Id WHERE ZReportId IS NULL";

        /// <summary>
        /// Used by All, Search and GetById, whose queries all share the column order of
        /// _SELECT_COLUMNS.
        /// </summary>
        private static readonly DocumentExtractor documentExtractor = new DocumentExtractor();
        private static readonly ShiftReportDataExtractor shiftReportExtractor = new ShiftReportDataExtractor();
        private static readonly PaymentRowMapper paymentRowMapper = new PaymentRowMapper();
        private static readonly EntityDateRowMapper entityDateRowMapper = new EntityDateRowMapper();
        private static readonly TaxAmountRowMapper taxAmountRowMapper = new TaxAmountRowMapper();

        /// <summary>
        /// Columns shared by item insert and update. TotalAfterDocumentDiscount is computed over
        /// all of document.Items, so a change to one item or to the document discount changes the
        /// value of the others, which is why Update rewrites every item.
        /// </summary>
        private static SQLiteQueryParameter[] GetDocumentItemArguments(Document document, DocumentItem item)
        {
            // The item discount is split into value, type and apply rule, so item.Discount must
            // not be null.
            return new[]
            {
                new SQLiteQueryParameter("Quantity", item.Quantity),
                new SQLiteQueryParameter("ExpectedQuantity", item.ExpectedQuantity),
                new SQLiteQueryParameter("PriceBeforeTax", item.PriceBeforeTax),
                new SQLiteQueryParameter("Discount", item.Discount.Value),
                new SQLiteQueryParameter("DiscountType", item.Discount.DiscountType),
                new SQLiteQueryParameter("DiscountApplyRule", item.Discount.DiscountApplyRule),
                new SQLiteQueryParameter("Price", item.Price),
                new SQLiteQueryParameter("PriceBeforeTaxAfterDiscount", item.PriceBeforeTaxWithDiscount),
                new SQLiteQueryParameter("PriceAfterDiscount", item.PriceWithDiscount),
                new SQLiteQueryParameter("Total", item.Total),
                new SQLiteQueryParameter("TotalAfterDocumentDiscount", TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(document, document.Items, item))
            };
        }

        /// <summary>
        /// Inserts the item and its taxes and sets its Id; the document must have its Id.
        /// </summary>
        private static void InsertDocumentItem(Document document, DocumentItem item, Connector connector, SQLiteConnection connection)
        {
            // Adds the insert-only columns: the parent document Id, which must already be set, and
            // the product with its current cost.
            var parameters = GetDocumentItemArguments(document, item).Concat(new[]
            {
                new SQLiteQueryParameter("DocumentId", document.Id),
                new SQLiteQueryParameter("ProductId", item.Product.Id),
                new SQLiteQueryParameter("ProductCost", item.Product.Cost)
            });

            // itemId receives the Id of the new row.
            connector.Execute(INSERT_DOCUMENT_ITEM, parameters, connection, out long itemId);

            // Set before the taxes are written, because each tax row is keyed by item.Id.
            item.Id = itemId;

            InsertDocumentItemTaxes(document, item, connector, connection);
        }

        /// <summary>
        /// A fixed tax is an amount per unit; the others come from the tax handler over the whole
        /// document.
        /// </summary>
        private static void InsertDocumentItemTaxes(Document document, DocumentItem item, Connector connector, SQLiteConnection connection)
        {
            foreach (var tax in item.Taxes)
            {
                // A fixed tax of rate 0.5 on quantity 4 stores 2; any other tax amount comes from
                // the handler, which sees the whole item list and may spread document-level
                // effects over it.
                var amount = tax.IsFixed ? tax.Rate * item.Quantity : TaxHandlerResolver.GetInstance().GetTaxAmount(document, document.Items, item, tax);

                connector.Execute(INSERT_DOCUMENT_ITEM_TAX, new[] {
                    new SQLiteQueryParameter("Id", item.Id),
                    new SQLiteQueryParameter("TaxId", tax.Id),
                    new SQLiteQueryParameter("Amount", amount) }, connection);
            }
        }

        /// <summary>
        /// Payments are recorded under the document's user.
        /// </summary>
        private static void InsertPayment(Document document, Payment payment, Connector connector, SQLiteConnection connection)
        {
            // UserId is the document's user, and DateCreated comes from the payment itself, not
            // from the current time.
            connector.Execute(INSERT_PAYMENT, new[] {
                new SQLiteQueryParameter("DocumentId", document.Id),
                new SQLiteQueryParameter("PaymentTypeId", payment.PaymentType.Id),
                new SQLiteQueryParameter("Amount", payment.Amount),
                new SQLiteQueryParameter("Date", payment.Date),
                new SQLiteQueryParameter("UserId", document.User.Id),
                new SQLiteQueryParameter("DateCreated", payment.DateCreated) }, connection, out long paymentId);

            // With its Id set the payment counts as stored, so a later Update updates it instead
            // of inserting it again.
            payment.Id = paymentId;
        }

        /// <summary>
        /// Columns written by both insert and update. A document without customer stores a null
        /// CustomerId; enum values are stored as their int values and the discount must not be
        /// null.
        /// </summary>
        private static SQLiteQueryParameter[] GetDocumentArguments(Document document)
        {
            return new[]
            {
                new SQLiteQueryParameter("CustomerId", document.Customer?.Id),
                new SQLiteQueryParameter("ReferenceDocumentNumber", document.ReferenceDocumentNumber),
                new SQLiteQueryParameter("Date", document.Date),
                new SQLiteQueryParameter("DueDate", document.DueDate),
                new SQLiteQueryParameter("StockDate", document.StockDate),
                new SQLiteQueryParameter("Total", document.Total),
                new SQLiteQueryParameter("InternalNote", document.InternalNote),
                new SQLiteQueryParameter("Note", document.Note),
                new SQLiteQueryParameter("Discount", document.Discount.Value),
                new SQLiteQueryParameter("DiscountType", (int)document.Discount.DiscountType),
                new SQLiteQueryParameter("DiscountApplyRule", (int)document.Discount.DiscountApplyRule),
                new SQLiteQueryParameter("PaidStatus", (int)document.PaidStatus)
            };
        }

        public override IEnumerable<Document> All()
        {
            // The joined query carries only the concatenated payment type names, not payment rows;
            // GetById adds those with a second query.
            return GetList(_SELECT_COLUMNS, documentExtractor);
        }

        /// <summary>
        /// Inserts the document with its items, their taxes and its payments in one transaction and
        /// sets their Ids.
        /// </summary>
        public override bool Insert(Document document)
        {
            // Declared outside the lambda so the Id assigned inside the transaction can decide the
            // return value.
            long documentId = 0;

            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                var parameters = GetDocumentArguments(document).Concat(new[]
                {
                    new SQLiteQueryParameter("Number", document.Number),
                    new SQLiteQueryParameter("UserId", document.User.Id),
                    new SQLiteQueryParameter("OrderNumber", document.OrderNumber),
                    new SQLiteQueryParameter("DateCreated", document.DateCreated),
                    new SQLiteQueryParameter("DocumentTypeId", document.DocumentType.Id),
                    new SQLiteQueryParameter("WarehouseId", document.Warehouse.Id)
                });

                // documentId receives the new row's Id, and every item and payment row below is
                // keyed by it.
                connector.Execute(INSERT_DOCUMENT, parameters, connection, out documentId);

                document.Id = documentId;

                // Items go in after document.Id is set, since InsertDocumentItem binds it as their
                // DocumentId.
                foreach (var item in document.Items)
                {
                    InsertDocumentItem(document, item, connector, connection);
                }

                // Payments also bind document.Id, so they follow the document row too.
                foreach (var payment in document.Payments)
                {
                    InsertPayment(document, payment, connector, connection);
                }
            });

            // A positive Id shows that the document row was written.
            return documentId > 0;
        }

        /// <summary>
        /// Saves the document, its items and payments in one transaction: stored items and payments
        /// the document no longer has are deleted, those without Id inserted, the others updated.
        /// </summary>
        public void Update(Document document)
        {
            // Both Id lists are read before the transaction starts and are compared with the
            // document as held in memory.
            var storedItemIds = GetList<long>(SELECT_ITEM_IDS_BY_DOCUMENT_ID, SQLiteQueryParameter.Single("DocumentId", document.Id));
            var storedPaymentIds = GetPayments(document.Id).Select(x => x.Id);

            TransactionHelper.Run(DataFile, (connector, connection) =>
            {
                var parameters = GetDocumentArguments(document).Concat(new[]
                {
                    new SQLiteQueryParameter("Id", document.Id),
                    new SQLiteQueryParameter("DateUpdated", DateTime.Now)
                });

                connector.Execute(UPDATE_DOCUMENT, parameters, connection);

                // E.g. stored items 1, 2 and 3 while the document holds 1, 3 and a new item: only
                // item 2 is removed.
                foreach (var id in storedItemIds.Where(id => !document.Items.Any(x => id.Equals(x.Id))))
                {
                    // Taxes first, since they reference the item that is removed next.
                    connector.Execute(DELETE_DOCUMENT_ITEM_TAXES, SQLiteQueryParameter.Single("Id", id), connection);
                    connector.Execute(DELETE_DOCUMENT_ITEM, SQLiteQueryParameter.Single("Id", id), connection);
                }

                foreach (var item in document.Items)
                {
                    // An item without Id has never been stored; InsertDocumentItem also sets its
                    // Id.
                    if (item.Id == null)
                    {
                        InsertDocumentItem(document, item, connector, connection);
                    }
                    else
                    {
                        // The stored taxes are then deleted and written again rather than updated,
                        // because their amounts depend on the whole current document and a tax may
                        // have been added to or dropped from the item.
                        connector.Execute(UPDATE_DOCUMENT_ITEM, GetDocumentItemArguments(document, item).Append(new SQLiteQueryParameter("Id", item.Id)), connection);
                        connector.Execute(DELETE_DOCUMENT_ITEM_TAXES, SQLiteQueryParameter.Single("Id", item.Id), connection);

                        InsertDocumentItemTaxes(document, item, connector, connection);
                    }
                }

                // Payments follow the same rule as items: stored ones missing from the document
                // are deleted.
                foreach (var id in storedPaymentIds.Where(id => !document.Payments.Any(x => id.Equals(x.Id))))
                {
                    connector.Execute(DELETE_PAYMENT, SQLiteQueryParameter.Single("Id", id), connection);
                }

                foreach (var payment in document.Payments)
                {
                    // A payment without Id is new and is inserted under the document's user.
                    if (payment.Id == null)
                    {
                        InsertPayment(document, payment, connector, connection);
                    }
                    else
                    {
                        connector.Execute(UPDATE_PAYMENT, new[] {
                            new SQLiteQueryParameter("Id", payment.Id),
                            new SQLiteQueryParameter("PaymentTypeId", payment.PaymentType.Id),
                            new SQLiteQueryParameter("Amount", payment.Amount),
                            new SQLiteQueryParameter("Date", payment.Date) }, connection);
                    }
                }
            });
        }

        public void SetCustomer(Document document, Customer customer)
        {
            // customer.Id is read, so customer must not be null; Update writes a null CustomerId
            // when the document has no customer.
            Execute(SET_CUSTOMER, new SQLiteQueryParameter("Id", document.Id), new SQLiteQueryParameter("CustomerId", customer.Id));
        }

        public IEnumerable<Document> Search(DocumentSearchParameters search)
        {
            // TrimToNull turns a blank number into null, which switches that filter off. The date
            // filter is off only when Start is null; with Start set a null End makes D.Date <=
            // :End never true, so no document matches. PaidStatus None is passed as 0, which also
            // disables its filter.
            return GetList(SEARCH_DOCUMENTS, new[] {
                new SQLiteQueryParameter("UserId", search.User?.Id),
                new SQLiteQueryParameter("Start", search.Start),
                new SQLiteQueryParameter("End", search.End),
                new SQLiteQueryParameter("CustomerId", search.Customer?.Id),
                new SQLiteQueryParameter("ProductId", search.Product?.Id),
                new SQLiteQueryParameter("DocumentTypeId", search.DocumentType?.Id),
                new SQLiteQueryParameter("DocumentCategoryId", search.DocumentCategory?.Id),
                new SQLiteQueryParameter("DocumentNumber", search.DocumentNumber.TrimToNull()),
                new SQLiteQueryParameter("ReferenceDocumentNumber", search.ReferenceDocumentNumber.TrimToNull()),
                new SQLiteQueryParameter("PaidStatus", (int)search.PaidStatus) }, documentExtractor);
        }

        /// <summary>
        /// The user's payments since clock-in, or null when there are none.
        /// </summary>
        public ShiftReport GetShiftReport(object userId)
        {
            // The query is filtered to one user, so the first report is that user's;
            // FirstOrDefault gives null when the user has no payment since clock-in.
            return GetList(SELECT_SHIFT_REPORT_BY_USER_ID, SQLiteQueryParameter.Single("UserId", userId), shiftReportExtractor).FirstOrDefault();
        }

        public IEnumerable<ShiftReport> GetShiftReports()
        {
            // Every user with payments on documents not yet clocked out, one report each as built
            // by the extractor.
            return GetList(SELECT_SHIFT_REPORTS, shiftReportExtractor);
        }

        /// <summary>
        /// Payments of the documents dated on the day of the given date.
        /// </summary>
        public IEnumerable<ShiftReport> GetShiftReports(DateTime date)
        {
            // date.Date drops the time of day, so a date at 14:30 still covers the whole day from
            // midnight to the next midnight.
            return GetList(SELECT_SHIFT_REPORTS_BY_DATE, new[] {
                new SQLiteQueryParameter("Date", date.Date),
                new SQLiteQueryParameter("NextDate", date.Date.AddDays(1)) }, shiftReportExtractor);
        }

        public void ClockOut(IEnumerable<object> usersIds)
        {
            // Marks every open document of these users, so the clocked-in shift reports no longer
            // count them.
            Execute(CLOCK_OUT_USERS, SQLiteQueryParameter.Single("Ids", usersIds));
        }

        /// <summary>
        /// The document with its payments, or null.
        /// </summary>
        public override Document GetById(object id)
        {
            // Many rows come back for one document; the extractor merges them and FirstOrDefault
            // yields null for an unknown Id.
            var result = GetList(GET_DOCUMENT_BY_ID, SQLiteQueryParameter.Single("Id", id), documentExtractor).FirstOrDefault();

            if (result != null)
            {
                // Filled only when the document exists, with the full payment rows the joined
                // select lacks.
                result.Payments = GetPayments(id).ToList();
            }

            return result;
        }

        public IEnumerable<Payment> GetPayments(object documentId)
        {
            return GetList(SELECT_PAYMENTS_BY_DOCUMENT_ID, SQLiteQueryParameter.Single("DocumentId", documentId), paymentRowMapper);
        }

        /// <summary>
        /// The highest Id ever given to a document, deleted ones included.
        /// </summary>
        public int GetLastDocumentId()
        {
            // Convert.ToInt32 throws an OverflowException once the stored value exceeds the int
            // range.
            return Convert.ToInt32(Get<long>(GET_LAST_DOCUMENT_ID));
        }

        /// <summary>
        /// Null when the year has no document of the type.
        /// </summary>
        internal object GetLastDocumentId(object documentTypeId, int year)
        {
            // Returned as object because MAX over no rows is NULL rather than a number.
            return Get<object>(GET_LAST_DOCUMENT_ID_BY_DOCUMENT_TYPE_AND_YEAR, new SQLiteQueryParameter("DocumentTypeId", documentTypeId), new SQLiteQueryParameter("Year", year));
        }

        public int GetNumberOfInventoryCounts()
        {
            // Counts every document of type Id 3, across all years.
            return Convert.ToInt32(Get<long>(GET_NUMBER_OF_INVENTORY_COUNTS));
        }

        public void SetPaidStatus(object documentId, PaidStatus status)
        {
            // DateUpdated takes the local time of the call.
            Execute(UPDATE_PAID_STATUS, new SQLiteQueryParameter("Id", documentId), new SQLiteQueryParameter("Status", (int)status), new SQLiteQueryParameter("DateUpdated", DateTime.Now));
        }

        /// <summary>
        /// The latest purchase date of each product that was ever purchased.
        /// </summary>
        public IEnumerable<EntityDate> GetLastPurchaseDate(IEnumerable<object> productIds)
        {
            // The result may hold fewer entries than productIds, one per product found.
            return GetList(SELECT_LAST_PURCHASE_DATES, SQLiteQueryParameter.Single("Ids", productIds), entityDateRowMapper);
        }

        public bool TaxExistsInDocuments(object taxId)
        {
            // True as soon as one stored item tax uses the tax, whatever its amount.
            return Get<bool>(TAX_EXISTS_IN_DOCUMENTS, SQLiteQueryParameter.Single("Id", taxId));
        }

        public IEnumerable<TaxAmount> GetDocumentTaxes(object id)
        {
            // Reads the stored per-item amounts; nothing is recomputed from rates here.
            return GetList(GET_DOCUMENT_TAX_AMOUNTS, SQLiteQueryParameter.Single("Id", id), taxAmountRowMapper);
        }

        /// <summary>
        /// Assigns every payment not yet in a Z report to the report.
        /// </summary>
        internal void CloseOpenPayments(ZReport report)
        {
            // report.Id must already be set, since it is written into every open payment row.
            Execute(CLOSE_OPEN_PAYMENTS, SQLiteQueryParameter.Single("Id", report.Id));
        }
    }
}
