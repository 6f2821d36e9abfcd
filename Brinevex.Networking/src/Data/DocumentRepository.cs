/*
 * Persists documents with their items, per-item taxes and payments in SQL Server, and reads them
 * back along with per-user shift totals by payment type. Insert and Update each open their own
 * connection and transaction. They write in dependency order: the document row first to get its
 * Id, then each item, then that item's tax rows once the item has an Id, then payments. An
 * exception rolls the transaction back. Reads use the base repository's GetList/Get with SQL
 * strings built once at type initialization, and shared static extractors turn rows into objects.
 * Item totals and tax amounts are computed by the TaxHandlerResolver handler at write time and
 * stored.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Brinevex.Networking.Data
{
	/// <summary>
	/// Document-specific repository: All and GetById use the joined document query, and Insert
	/// writes several tables in one transaction instead of a single-row insert.
	/// </summary>
	public class DocumentRepository : EntityRepository<Document>
	{
		private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Ids compared with DocumentType.DocumentCategoryId; the sales one is concatenated as a
		/// literal into the shift-report queries below.
		/// </summary>
		private const int DOCUMENT_CATEGORY_EXPENSES_ID = 1;
		private const int DOCUMENT_CATEGORY_SALES_ID = 2;
		private const int DOCUMENT_CATEGORY_INVENTORY_ID = 3;

		/// <summary>
		/// Column list shared by every full document read. Many entries share a column name (Id,
		/// Name, Code, Rate) and carry no alias, so they can only be told apart by position;
		/// adding, removing or reordering an entry shifts every ordinal after it.
		/// dbo.DocumentPaymentTypes is a database function evaluated per row with the document Id.
		/// </summary>
		private static readonly string _COLUMNS = @"D.Id, 
                                                    D.Number, 
                                                    D.UserId, 
                                                    C.Id, 
                                                    C.Name, 
                                                    D.OrderNumber, 
                                                    D.Date, 
                                                    D.StockDate, 
                                                    D.Total, 
                                                    D.ReferenceDocumentNumber,
                                                    D.DateCreated, 
                                                    D.DateUpdated,

                                                    DI.Id, 
                                                    DI.Quantity, 
                                                    DI.ExpectedQuantity, 
                                                    DI.Discount, 
                                                    DI.PriceBeforeTax,        
                                                    DI.Price,
        
                                                    Tax.Id,
                                                    Tax.Code,
                                                    Tax.Name,
                                                    Tax.Rate,
                                                    Tax.IsFixed,
                                                    Tax.IsTaxOnTotal,

                                                    P.Id,
                                                    P.Name,
                                                    P.Code,
                                                    P.IsService,
                                                    P.IsPriceChangeAllowed,
                                                    P.IsUsingDefaultQuantity,
                                                    P.MeasurementUnit,
                                                    P.PLU,
                                                    dbo.DocumentPaymentTypes(D.Id),

                                                    C.TaxNumber, 
                                                    C.StreetName, 
                                                    C.PostalCode, 
                                                    C.City, 

                                                    DT.Id,
                                                    DT.Code,
                                                    DT.Name,
                                                    DT.StockDirection,
                                                    DT.EditorType, 
                                                    DT.PrintTemplate, 

                                                    W.Id, 
                                                    W.Name, 

                                                    U.FirstName, 
                                                    U.LastName, 

                                                    DC.Id, 
                                                    DC.Name, 

                                                    D.InternalNote, 
                                                    D.Note, 
                                                    D.DueDate, 
                                                    DI.DiscountType,
                                                    D.Discount,
                                                    D.DiscountType,
                                                    D.PaidStatus, 
                                                    C.Code, 
                                                    C.PhoneNumber, 
                                                    C.Email,

                                                    DI.ProductCost,
                                                    P.Price,
                                                    P.IsTaxInclusivePrice,

                                                    CR.Id,
                                                    CR.Name,

                                                    DT.PriceType, 
                                                    D.DiscountApplyRule,
                                                    DI.DiscountApplyRule, 
                                                    DC.LanguageKey, 
                                                    DT.LanguageKey,
                                                    P.LastPurchasePrice,

                                                    C.AdditionalStreetName,
                                                    C.BuildingNumber,
                                                    C.PlotIdentification,
                                                    C.CitySubdivisionName,
                                                    C.CountrySubentity, 

                                                    CT.Id,
                                                    CT.Code,
                                                    CT.Name,

                                                    P.Markup,

                                                    T2.Id,
                                                    T2.Code,
                                                    T2.Name,
                                                    T2.Rate,
                                                    T2.IsFixed,
                                                    T2.IsTaxOnTotal ";

		/// <summary>
		/// Type, category, warehouse and user are inner joins, so a document lacking any of them is
		/// not returned. The left joins multiply rows: item A with 2 item taxes and 1 product tax
		/// gives 2 rows, item B with 1 item tax and 3 product taxes gives 3, so the document's
		/// columns repeat over 5 rows. A document with no items still yields 1 row with NULL item
		/// columns. Country is reached through the customer.
		/// </summary>
		private static readonly string _TABLES = @" Document AS D
                                                    INNER JOIN DocumentType DT ON DT.Id = D.DocumentTypeId
                                                    INNER JOIN DocumentCategory DC ON DT.DocumentCategoryId = DC.Id
                                                    INNER JOIN Warehouse W ON W.Id = D.WarehouseId
                                                    INNER JOIN [User] U ON U.Id = D.UserId
                                                    LEFT JOIN CashRegister CR ON CR.Id = D.CashRegisterId
                                                    LEFT JOIN Customer C ON D.CustomerId = C.Id
                                                    LEFT JOIN DocumentItem DI ON DI.DocumentId = D.Id
                                                    LEFT JOIN Product P ON P.Id = DI.ProductId
                                                    LEFT JOIN DocumentItemTax DIT ON DI.Id = DIT.DocumentItemId 
                                                    LEFT JOIN Tax ON Tax.Id = DIT.TaxId  
                                                    LEFT JOIN Country CT ON C.CountryId = CT.Id 
                                                    LEFT JOIN ProductTax PT ON P.Id = PT.ProductId
                                                    LEFT JOIN Tax T2 ON T2.Id = PT.TaxId ";

		/// <summary>
		/// Static initializers run in textual order, so _COLUMNS and _TABLES must stay declared
		/// above this line; moved below, they would still be null here and concatenate as empty
		/// text.
		/// </summary>
		private static readonly string _SELECT_COLUMNS = "SELECT " + _COLUMNS + " FROM " + _TABLES;

		private static readonly string INSERT_DOCUMENT = @"INSERT INTO Document (Number, UserId, CustomerId, CashRegisterId, ReferenceDocumentNumber, OrderNumber, Date, DueDate, StockDate, Total, InternalNote, Note, DateCreated, DateUpdated, DocumentTypeId, WarehouseId, Discount, DiscountType, DiscountApplyRule, PaidStatus) OUTPUT INSERTED.[Id] VALUES (@Number, @UserId, @CustomerId, @CashRegisterId, @ReferenceDocumentNumber, @OrderNumber, @Date, @DueDate, @StockDate, @Total, @InternalNote, @Note, @DateCreated, @DateCreated, @DocumentTypeId, @WarehouseId, @Discount, @DiscountType, @DiscountApplyRule, @PaidStatus)";
		/// <summary>
		/// Number, UserId, OrderNumber, DocumentTypeId, WarehouseId, CashRegisterId and DateCreated
		/// are not in this statement, so they keep their inserted values.
		/// </summary>
		private static readonly string UPDATE_DOCUMENT = @"UPDATE Document SET Date=@Date, DueDate=@DueDate, StockDate=@StockDate, CustomerId=@CustomerId, ReferenceDocumentNumber=@ReferenceDocumentNumber, Discount=@Discount, DiscountType=@DiscountType, DiscountApplyRule=@DiscountApplyRule, Total=@Total, Note=@Note, InternalNote=@InternalNote, PaidStatus=@PaidStatus, DateUpdated=@DateUpdated WHERE Id=@Id";

		/// <summary>
		/// Stores the computed discounted prices and totals next to the inputs; the OUTPUT Id is
		/// needed before the item's tax rows can be written.
		/// </summary>
		private static readonly string INSERT_DOCUMENT_ITEM = @"INSERT INTO DocumentItem (DocumentId, ProductId, Quantity, ExpectedQuantity, Discount, DiscountType, DiscountApplyRule, PriceBeforeTax, Price, PriceAfterDiscount, PriceBeforeTaxAfterDiscount, Total, ProductCost, TotalAfterDocumentDiscount) OUTPUT INSERTED.[Id] VALUES (@DocumentId, @ProductId, @Quantity, @ExpectedQuantity, @Discount, @DiscountType, @DiscountApplyRule, @PriceBeforeTax, @Price, @PriceAfterDiscount, @PriceBeforeTaxAfterDiscount, @Total, @ProductCost, @TotalAfterDocumentDiscount)";
		/// <summary>
		/// ProductId and ProductCost are not updated, so an existing item keeps the product and
		/// cost it was inserted with.
		/// </summary>
		private static readonly string UPDATE_DOCUMENT_ITEM = @"UPDATE DocumentItem SET Quantity=@Quantity, ExpectedQuantity=@ExpectedQuantity, PriceBeforeTax=@PriceBeforeTax, Discount=@Discount, PriceBeforeTaxAfterDiscount=@PriceBeforeTaxAfterDiscount, DiscountType=@DiscountType, DiscountApplyRule=@DiscountApplyRule, Price=@Price, PriceAfterDiscount=@PriceAfterDiscount, Total=@Total, TotalAfterDocumentDiscount=@TotalAfterDocumentDiscount WHERE Id=@Id";
		private static readonly string INSERT_DOCUMENT_ITEM_TAX = @"INSERT INTO DocumentItemTax (DocumentItemId, TaxId, Amount) VALUES (@Id, @TaxId, @Amount)";
		/// <summary>
		/// Used both when an item is removed and before an item's taxes are rewritten.
		/// </summary>
		private static readonly string DELETE_DOCUMENT_ITEM_TAXES = @"DELETE FROM DocumentItemTax WHERE DocumentItemId=@id";

		private static readonly string INSERT_PAYMENT = @"INSERT INTO Payment (DocumentId, PaymentTypeId, Amount, Date, UserId, DateCreated) OUTPUT INSERTED.[Id] VALUES (@DocumentId, @PaymentTypeId, @Amount, @Date, @UserId, @DateCreated)";
		private static readonly string UPDATE_PAYMENT = @"UPDATE Payment SET PaymentTypeId=@PaymentTypeId, Amount=@Amount, Date=@Date WHERE Id=@Id";
		private static readonly string DELETE_PAYMENT = @"DELETE FROM Payment WHERE Id=@Id";

		/// <summary>
		/// Joined with PaymentType so each payment carries its type's name and its MarkAsPaid and
		/// OpenCashDrawer flags.
		/// </summary>
		private static readonly string SELECT_PAYMENTS_BY_DOCUMENT_ID = "SELECT P.Id, PT.Id, PT.Name, PT.MarkAsPaid, P.Amount, P.Date, PT.OpenCashDrawer FROM Payment P INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId WHERE P.DocumentId = @DocumentId";

		private static readonly string SEARCH_DOCUMENTS = _SELECT_COLUMNS +
		@"  WHERE (@CustomerId IS NULL OR D.CustomerId=@CustomerId) 
                AND (@DocumentNumber IS NULL OR D.Number=@DocumentNumber) 
                AND (@CashRegisterId IS NULL OR D.CashRegisterId=@CashRegisterId) 
                AND (@ReferenceDocumentNumber IS NULL OR D.ReferenceDocumentNumber=@ReferenceDocumentNumber) 
                AND (@DocumentTypeId IS NULL OR D.DocumentTypeId=@DocumentTypeId) 
                AND (@DocumentCategoryId IS NULL OR DC.Id=@DocumentCategoryId) 
                AND (@UserId IS NULL OR D.UserId=@UserId) 
                AND (@PaidStatus = 0 OR D.PaidStatus=@PaidStatus) 
                AND (@Start IS NULL OR (D.Date >= @Start AND D.Date <= @End))
                AND (@ProductId IS NULL OR D.Id IN (SELECT DocumentId FROM DocumentItem WHERE ProductId=@ProductId)) ORDER BY D.Date, D.StockDate";

		/// <summary>
		/// Returns every joined row of one document; the extractor folds them into a single
		/// Document.
		/// </summary>
		private static readonly string GET_DOCUMENT_BY_ID = _SELECT_COLUMNS + " WHERE D.Id=@Id";
		private static readonly string SET_CUSTOMER = @"UPDATE Document SET CustomerId=@CustomerId WHERE Id=@Id";

		/// <summary>
		/// One total per user and payment type. Payments on documents whose type has StockDirection
		/// 1 are subtracted. For example, payments of 50 and 20 with the same type, where the 20
		/// belongs to a StockDirection 1 document, give 50 - 20 = 30.
		/// </summary>
		private static readonly string SELECT_SHIFT_REPORTS_COLUMNS = @"SELECT  U.Id, 
                                                                                U.FirstName, 
                                                                                U.LastName, 
                                                                                PT.Id, 
                                                                                PT.Name, 
                                                                                SUM(CASE WHEN DT.StockDirection=1 THEN -P.Amount ELSE P.Amount END) 
                                                                        FROM    [User] U 
                                                                                INNER JOIN Document D ON D.UserId = U.Id
                                                                                INNER JOIN DocumentType DT ON D.DocumentTypeId = DT.Id
                                                                                INNER JOIN Payment P ON P.DocumentId = D.Id
                                                                                INNER JOIN PaymentType PT ON PT.Id = P.PaymentTypeId";

		/// <summary>
		/// The CASE yields a BIT, read as bool; EXISTS stops at the first matching item tax row.
		/// </summary>
		private static readonly string TAX_EXISTS_IN_DOCUMENTS = @"SELECT CASE WHEN EXISTS(SELECT TOP 1 1 FROM DocumentItemTax WHERE TaxId=@Id) THEN CAST(1 AS BIT) ELSE CAST (0 AS BIT) END";

		/// <summary>
		/// Grouping gives one row per user and payment type pair, ordered by user then payment type
		/// name.
		/// </summary>
		private static readonly string _GROUP_BY_SHIFT_REPORTS = " GROUP   BY U.Id, U.FirstName, U.LastName, PT.Id, PT.Name ";
		private static readonly string _ORDER_BY_PAYMENT_TYPE = " ORDER   BY U.Id, PT.Name ";

		/// <summary>
		/// Only sales-category documents with a nonzero StockDirection, on the given register, not
		/// yet clocked out, and belonging to one user.
		/// </summary>
		private static readonly string SELECT_SHIFT_REPORT_BY_USER_ID = SELECT_SHIFT_REPORTS_COLUMNS + " WHERE DT.DocumentCategoryId = " + DOCUMENT_CATEGORY_SALES_ID.ToString() + " AND DT.StockDirection <> 0 AND D.CashRegisterId=@CashRegisterId AND D.IsClockedOut = 0 AND D.UserId=@UserId" + _GROUP_BY_SHIFT_REPORTS + _ORDER_BY_PAYMENT_TYPE;
		/// <summary>
		/// Same filters as the per-user query, but covering every user of the register.
		/// </summary>
		private static readonly string SELECT_SHIFT_REPORTS = SELECT_SHIFT_REPORTS_COLUMNS + " WHERE DT.DocumentCategoryId = " + DOCUMENT_CATEGORY_SALES_ID.ToString() + " AND DT.StockDirection <> 0 AND D.CashRegisterId=@CashRegisterId AND D.IsClockedOut = 0" + _GROUP_BY_SHIFT_REPORTS + _ORDER_BY_PAYMENT_TYPE;

		/// <summary>
		/// Also stamps DateUpdated, as Update does.
		/// </summary>
		private static readonly string UPDATE_PAID_STATUS = @"UPDATE Document SET PaidStatus=@Status, DateUpdated=@DateUpdated WHERE Id=@Id";

		/// <summary>
		/// Latest Date per product among documents of type id 1. Products never on such a document
		/// produce no row rather than a NULL date.
		/// </summary>
		private static readonly string SELECT_LAST_PURCHASE_DATES = "SELECT DI.ProductId AS Id, MAX(D.Date) AS Date FROM Document D INNER JOIN DocumentItem DI ON D.Id = DI.DocumentId WHERE D.DocumentTypeId = 1 AND DI.ProductId IN (@Ids) GROUP BY DI.ProductId";

		/// <summary>
		/// This query does not filter on IsClockedOut, so clocked-out documents count too. D.Date
		/// is compared by equality, so only documents whose stored Date equals the parameter
		/// exactly, including any time part, are included.
		/// </summary>
		private static readonly string SELECT_SHIFT_REPORTS_BY_DATE = SELECT_SHIFT_REPORTS_COLUMNS + " WHERE DT.DocumentCategoryId = " + DOCUMENT_CATEGORY_SALES_ID.ToString() + " AND DT.StockDirection <> 0 AND CashregisterId=@CashRegisterId AND D.Date=@Date" + _GROUP_BY_SHIFT_REPORTS + _ORDER_BY_PAYMENT_TYPE;

		/// <summary>
		/// Marks the listed users' open documents on the register as clocked out, which drops them
		/// from the two queries above that require IsClockedOut = 0.
		/// </summary>
		private static readonly string CLOCK_OUT_USERS = "UPDATE Document SET IsClockedOut=1 WHERE CashregisterId=@CashRegisterId AND IsClockedOut=0 AND UserId IN (@Ids)";
		private static readonly string SELECT_ITEM_IDS_BY_DOCUMENT_ID = @"SELECT I.Id FROM DocumentItem I WHERE I.DocumentId = @DocumentId";

		private static readonly string DELETE_DOCUMENT_ITEM = @"DELETE FROM DocumentItem WHERE Id = @Id";

		/// <summary>
		/// IDENT_CURRENT returns the last identity value generated for Document in any session or
		/// scope, not necessarily one created by this caller.
		/// </summary>
		private static readonly string GET_LAST_DOCUMENT_ID = @"SELECT IDENT_CURRENT('Document')";
		/// <summary>
		/// Highest Id of the type whose Date falls in the given calendar year; MAX gives NULL when
		/// there is none.
		/// </summary>
		private static readonly string GET_LAST_DOCUMENT_ID_BY_DOCUMENT_TYPE_AND_YEAR = @"SELECT MAX(Id) FROM Document WHERE DocumentTypeId=@DocumentTypeId AND DATEPART(YEAR, Date) = @Year";
		
		/// <summary>
		/// Counts documents of type id 3 across all dates.
		/// </summary>
		private static readonly string GET_NUMBER_OF_INVENTORY_COUNTS = @"SELECT COUNT(*) FROM Document WHERE DocumentTypeId=3";
		/// <summary>
		/// Sums item tax amounts per tax over all items of one document. For example, two items
		/// carrying the same tax with amounts 1.5 and 2.5 give one row with 4.0.
		/// </summary>
		private static readonly string GET_DOCUMENT_TAX_AMOUNTS = @"SELECT	T.Id, 
		                                                                    T.Code, 
		                                                                    T.Name, 
		                                                                    T.Rate, 
		                                                                    T.IsFixed, 
		                                                                    T.IsTaxOnTotal, 
		                                                                    SUM(DIT.Amount) AS Amount
                                                                    FROM    DocumentItem AS DI INNER JOIN
                                                                            DocumentItemTax AS DIT ON DIT.DocumentItemId = DI.Id INNER JOIN
                                                                            Tax AS T ON T.Id = DIT.TaxId
                                                                    WHERE   (DI.DocumentId = @Id)
                                                                    GROUP BY T.Id, T.Code, T.Name, T.Rate, T.IsFixed, T.IsTaxOnTotal";

		/// <summary>
		/// Assigns the report Id to every payment in the table that has none yet, with no register
		/// or date filter.
		/// </summary>
		private static readonly string CLOSE_OPEN_PAYMENTS = "UPDATE Payment SET ZReportId = @Id WHERE ZReportId IS NULL";

		/// <summary>
		/// Shared by all repository instances and calls.
		/// </summary>
		private static readonly DocumentExtractor documentExtractor = new DocumentExtractor();
		private static readonly ShiftReportDataExtractor shiftReportExtractor = new ShiftReportDataExtractor();
		private static readonly PaymentRowMapper paymentRowMapper = new PaymentRowMapper();
		private static readonly EntityDateRowMapper entityDateRowMapper = new EntityDateRowMapper();
		private static readonly TaxAmountRowMapper taxAmountRowMapper = new TaxAmountRowMapper();

		/// <summary>
		/// Expects document.Id to be set already, and item.Product and item.Discount to be
		/// non-null. TotalAfterDocumentDiscount is computed by the tax handler from the document,
		/// its full item list and this item, and is not read from the item.
		/// </summary>
		private static void InsertDocumentItem(Document document, Connector connector, SqlTransaction transaction, DocumentItem item)
		{
			QueryParameter[] parameters = {
				new QueryParameter("DocumentId", document.Id),
				new QueryParameter("ProductId", item.Product.Id),
				new QueryParameter("Quantity", item.Quantity),
				new QueryParameter("ExpectedQuantity", item.ExpectedQuantity),
				new QueryParameter("PriceBeforeTax", item.PriceBeforeTax),
				new QueryParameter("Discount", item.Discount.Value),
				new QueryParameter("DiscountType", item.Discount.DiscountType),
				new QueryParameter("DiscountApplyRule", item.Discount.DiscountApplyRule),
				new QueryParameter("Price", item.Price),
				new QueryParameter("PriceBeforeTaxAfterDiscount", item.PriceBeforeTaxWithDiscount),
				new QueryParameter("PriceAfterDiscount", item.PriceWithDiscount),
				new QueryParameter("Total", item.Total),
				new QueryParameter("ProductCost", item.Product.Cost),
				new QueryParameter("TotalAfterDocumentDiscount", TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(document, document.Items, item))
			};

			// Only a positive returned Id is copied onto the item. Otherwise item.Id keeps its
			// previous value, which the tax rows below then use.
			var itemId = connector.SelectValue<int>(INSERT_DOCUMENT_ITEM, parameters, transaction: transaction);

			if (itemId > 0)
			{
				item.Id = itemId;
			}

			// Must run after the Id assignment, because each tax row is keyed by item.Id.
			InsertDocumentItemTaxes(document, item, connector, transaction);
		}

		/// <summary>
		/// The payment's UserId is taken from the document's user, not from the payment. payment.Id
		/// is overwritten with whatever the insert returns.
		/// </summary>
		private static void InsertPayment(Document document, Connector connector, SqlTransaction transaction, Payment payment)
		{
			QueryParameter[] paymentParameters = {
				new QueryParameter("DocumentId", document.Id),
				new QueryParameter("PaymentTypeId", payment.PaymentType.Id),
				new QueryParameter("Amount", payment.Amount),
				new QueryParameter("Date", payment.Date),
				new QueryParameter("UserId", document.User.Id),
				new QueryParameter("DateCreated", payment.DateCreated)
			};

			var paymentId = connector.SelectValue<int>(INSERT_PAYMENT, paymentParameters, transaction: transaction);
			payment.Id = paymentId;
		}

		private static void InsertDocumentItemTaxes(Document document, DocumentItem item, Connector connector, SqlTransaction transaction)
		{
			if (item.Taxes.Any())
			{
				foreach (var tax in item.Taxes)
				{
					// A fixed tax is rate times quantity; for example, a rate of 0.5 on 4 units
					// stores 2. Any other tax amount comes from the tax handler, given the whole
					// document.
					var amount = tax.IsFixed ? tax.Rate * item.Quantity : TaxHandlerResolver.GetInstance().GetTaxAmount(document, document.Items, item, tax);

					connector.Execute(INSERT_DOCUMENT_ITEM_TAX, new[] {
					new QueryParameter("Id", item.Id),
					new QueryParameter("TaxId", tax.Id),
					new QueryParameter("Amount", amount)}, transaction);
				}
			}
		}

		/// <summary>
		/// Runs through the base GetList without the caller's SqlTransaction, so it sees only
		/// committed item rows.
		/// </summary>
		private IEnumerable<int> GetItemIds(object documentId)
		{
			return GetList<int>(SELECT_ITEM_IDS_BY_DOCUMENT_ID, QueryParameter.Single("DocumentId", documentId));
		}

		/// <summary>
		/// Every document with all its joined rows and no filter; payments come only from the
		/// payment-types column, not from GetPayments.
		/// </summary>
		public override IEnumerable<Document> All()
		{
			return base.GetList(_SELECT_COLUMNS, documentExtractor);
		}

		/// <summary>
		/// Returns true when the inserted document got a positive identity. On any failure the
		/// transaction is rolled back and the exception rethrown, so a false return only means a
		/// non-positive Id.
		/// </summary>
		public override bool Insert(Document document)
		{
			// The transaction is begun on this SqlConnection and passed to every connector call; a
			// write that does not receive it would fall outside the commit and rollback.
			using (var connector = new Connector())
			using (var connection = new SqlConnection(Connector.ConnectionString))
			{
				connection.Open();

				using (var transaction = connection.BeginTransaction())
				{
					logger.Debug("Creating document " + document.Number);

					try
					{
						QueryParameter[] parameters = {
							new QueryParameter("Number", document.Number),
							new QueryParameter("UserId", document.User.Id),
							new QueryParameter("CustomerId", document.Customer?.Id),
							new QueryParameter("ReferenceDocumentNumber", document.ReferenceDocumentNumber),
							new QueryParameter("OrderNumber", document.OrderNumber),
							new QueryParameter("Date", document.Date),
							new QueryParameter("DueDate", document.DueDate),
							new QueryParameter("StockDate", document.StockDate),
							new QueryParameter("Total", document.Total),
							new QueryParameter("DateCreated", document.DateCreated),
							new QueryParameter("DocumentTypeId", document.DocumentType.Id),
							new QueryParameter("WarehouseId", document.Warehouse.Id),
							new QueryParameter("InternalNote", document.InternalNote),
							new QueryParameter("Note", document.Note),
							new QueryParameter("Discount", document.Discount.Value),
							new QueryParameter("DiscountType", (int)document.Discount.DiscountType),
							new QueryParameter("DiscountApplyRule", (int)document.Discount.DiscountApplyRule),
							new QueryParameter("PaidStatus", (int)document.PaidStatus),
							new QueryParameter("CashRegisterId", document.CashRegister?.Id),
						};

						// The document Id must be assigned before the items are inserted, since
						// each item row and payment row takes document.Id.
						var documentId = connector.SelectValue<int>(INSERT_DOCUMENT, parameters, transaction: transaction);
						document.Id = documentId;

						logger.Debug(string.Format("Document created successfully. Document id: {0}. Inserting document items.", document.Id));

						foreach (var item in document.Items)
						{
							InsertDocumentItem(document, connector, transaction, item);
						}

						logger.Debug("Document items inserted successfully. Inserting document payments");

						foreach (var payment in document.Payments)
						{
							InsertPayment(document, connector, transaction, payment);
						}

						logger.Debug("Document created successfully. Committing transaction.");

						// Committed only after the document, all items with their taxes, and all
						// payments have been written; the return happens after commit.
						transaction.Commit();

						return documentId > 0;
					}
					catch (Exception ex)
					{
						logger.Error(ex);

						// Rollback has its own try so that a failing rollback is only logged and
						// does not replace the original exception.
						try
						{
							transaction.Rollback();
						}
						catch (Exception ex2)
						{
							logger.Error("Error occured while trying to rollback transaction", ex2);
						}

						// A bare throw rethrows the original exception with its stack intact.
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Saves the document, its items and payments in one transaction: stored items and
		/// payments the document no longer has are deleted, those without Id inserted, the others
		/// updated with their taxes written again.
		/// </summary>
		public void Update(Document document)
		{
			// Read before the transaction and outside it; these lists decide which stored items
			// and payments are deleted below.
			var storedItemIds = GetItemIds(document.Id).ToList();
			var storedPaymentIds = GetPayments(document.Id).Select(x => x.Id).ToList();

			using (var connector = new Connector())
			using (var connection = new SqlConnection(Connector.ConnectionString))
			{
				connection.Open();

				using (var transaction = connection.BeginTransaction())
				{
					try
					{
						connector.Execute(UPDATE_DOCUMENT, new[] {
							new QueryParameter("Id", document.Id),
							new QueryParameter("Date", document.Date),
							new QueryParameter("DueDate", document.DueDate),
							new QueryParameter("StockDate", document.StockDate),
							new QueryParameter("CustomerId", document.Customer?.Id),
							new QueryParameter("ReferenceDocumentNumber", document.ReferenceDocumentNumber),
							new QueryParameter("Discount", document.Discount.Value),
							new QueryParameter("DiscountType", (int)document.Discount.DiscountType),
							new QueryParameter("DiscountApplyRule", (int)document.Discount.DiscountApplyRule),
							new QueryParameter("Total", document.Total),
							new QueryParameter("Note", document.Note),
							new QueryParameter("InternalNote", document.InternalNote),
							new QueryParameter("PaidStatus", (int)document.PaidStatus),
							new QueryParameter("DateUpdated", DateTime.Now)}, transaction);

						// Stored items missing from document.Items are deleted, tax rows first
						// because they reference the item. New items have a null Id and never
						// match a stored Id.
						foreach (var id in storedItemIds.Where(id => !document.Items.Any(x => id.Equals(x.Id))))
						{
							connector.Execute(DELETE_DOCUMENT_ITEM_TAXES, new[] { new QueryParameter("id", id) }, transaction);
							connector.Execute(DELETE_DOCUMENT_ITEM, new[] { new QueryParameter("Id", id) }, transaction);
						}

						foreach (var item in document.Items)
						{
							// A null Id marks a new item; InsertDocumentItem also writes its tax
							// rows.
							if (item.Id == null)
							{
								InsertDocumentItem(document, connector, transaction, item);
								continue;
							}

							connector.Execute(UPDATE_DOCUMENT_ITEM, new[] {
								new QueryParameter("Id", item.Id),
								new QueryParameter("Quantity", item.Quantity),
								new QueryParameter("ExpectedQuantity", item.ExpectedQuantity),
								new QueryParameter("PriceBeforeTax", item.PriceBeforeTax),
								new QueryParameter("Discount", item.Discount.Value),
								new QueryParameter("PriceBeforeTaxAfterDiscount", item.PriceBeforeTaxWithDiscount),
								new QueryParameter("DiscountType", item.Discount.DiscountType),
								new QueryParameter("DiscountApplyRule", item.Discount.DiscountApplyRule),
								new QueryParameter("Price", item.Price),
								new QueryParameter("PriceAfterDiscount", item.PriceWithDiscount),
								new QueryParameter("Total", item.Total),
								new QueryParameter("TotalAfterDocumentDiscount", TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(document, document.Items, item))}, transaction);
							// Existing tax rows are deleted and rewritten so amounts follow the
							// new quantity and prices. For example, a fixed 0.5 rate on an item
							// going from 4 to 6 units changes the stored amount from 2 to 3.
							connector.Execute(DELETE_DOCUMENT_ITEM_TAXES, new[] { new QueryParameter("id", item.Id) }, transaction);
							InsertDocumentItemTaxes(document, item, connector, transaction);
						}

						// Stored payments missing from document.Payments are deleted; a payment
						// with a null Id never matches.
						foreach (var id in storedPaymentIds.Where(id => !document.Payments.Any(x => id.Equals(x.Id))))
						{
							connector.Execute(DELETE_PAYMENT, new[] { new QueryParameter("Id", id) }, transaction);
						}

						foreach (var payment in document.Payments)
						{
							// A null Id marks a new payment, inserted with the document user's Id.
							if (payment.Id == null)
							{
								InsertPayment(document, connector, transaction, payment);
								continue;
							}

							// Only the type, amount and date change; UserId and DateCreated keep
							// their inserted values.
							connector.Execute(UPDATE_PAYMENT, new[] {
								new QueryParameter("Id", payment.Id),
								new QueryParameter("PaymentTypeId", payment.PaymentType.Id),
								new QueryParameter("Amount", payment.Amount),
								new QueryParameter("Date", payment.Date)}, transaction);
						}

						transaction.Commit();
					}
					catch (Exception ex)
					{
						logger.Error(ex);
						// Rollback then rethrow, so none of the document, item or payment changes
						// persist.
						transaction.Rollback();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Dereferences customer, so it must not be null; unlike Update, this leaves DateUpdated
		/// unchanged.
		/// </summary>
		public void SetCustomer(Document document, Customer customer)
		{
			Execute(SET_CUSTOMER, new[] {
				new QueryParameter("Id", document.Id),
				new QueryParameter("CustomerId", customer.Id),
			});
		}

		/// <summary>
		/// Blank number strings become null through TrimToNull, which turns their filters off.
		/// PaidStatus is sent as int, where 0 disables that filter. Payments are not loaded
		/// separately.
		/// </summary>
		public IEnumerable<Document> Search(DocumentSearchParameters search)
		{
			return GetList(SEARCH_DOCUMENTS, new[] {
				new QueryParameter("UserId", search.User?.Id),
				new QueryParameter("Start", search.Start),
				new QueryParameter("End", search.End),
				new QueryParameter("CashRegisterId", search.CashRegister?.Id),
				new QueryParameter("CustomerId", search.Customer?.Id),
				new QueryParameter("ProductId", search.Product?.Id),
				new QueryParameter("DocumentTypeId", search.DocumentType?.Id),
				new QueryParameter("DocumentCategoryId", search.DocumentCategory?.Id),
				new QueryParameter("DocumentNumber", search.DocumentNumber.TrimToNull()),
				new QueryParameter("ReferenceDocumentNumber", search.ReferenceDocumentNumber.TrimToNull()),
				new QueryParameter("PaidStatus", (int)search.PaidStatus),
			}, documentExtractor);
		}

		/// <summary>
		/// The query is limited to one user; returns the first report the extractor builds, or null
		/// when it yields none.
		/// </summary>
		public ShiftReport GetShiftReport(object userId, object cashRegisterId)
		{
			return GetList(SELECT_SHIFT_REPORT_BY_USER_ID,
						new[] {
							new QueryParameter("UserId", userId),
							new QueryParameter("CashRegisterId", cashRegisterId)
			}, shiftReportExtractor).FirstOrDefault();
		}

		public IEnumerable<ShiftReport> GetShiftReports(object cashRegisterId)
		{
			return GetList(SELECT_SHIFT_REPORTS, QueryParameter.Single("CashRegisterId", cashRegisterId), shiftReportExtractor);
		}

		/// <summary>
		/// Includes clocked-out documents, because the by-date query has no IsClockedOut filter.
		/// </summary>
		public IEnumerable<ShiftReport> GetShiftReports(object cashRegisterId, DateTime date)
		{
			return GetList(SELECT_SHIFT_REPORTS_BY_DATE,
						new[] {
							new QueryParameter("Date", date),
							new QueryParameter("CashRegisterId", cashRegisterId)
						}, shiftReportExtractor);
		}

		/// <summary>
		/// Documents already clocked out are not touched again.
		/// </summary>
		public void ClockOut(object cashRegisterId, IEnumerable<object> usersIds)
		{
			Execute(CLOCK_OUT_USERS, new[] {
				new QueryParameter("CashRegisterId", cashRegisterId),
				new QueryParameter("Ids", usersIds),
			});
		}

		/// <summary>
		/// Two queries: the joined document rows, then its payments. When no document matches, the
		/// result is null and payments are not queried.
		/// </summary>
		public override Document GetById(object id)
		{
			var result = GetList(GET_DOCUMENT_BY_ID, QueryParameter.Single("Id", id), documentExtractor).FirstOrDefault();

			if (result != null)
			{
				result.Payments = GetPayments(id).ToList();
			}

			return result;
		}

		public IEnumerable<Payment> GetPayments(object documentId)
		{
			// ToList runs the query now rather than when the caller enumerates.
			return GetList(SELECT_PAYMENTS_BY_DOCUMENT_ID, QueryParameter.Single("DocumentId", documentId), paymentRowMapper).ToList();
		}

		public int GetLastDocumentId()
		{
			// Reflects the latest identity across all sessions, so it may include documents
			// inserted by others.
			return Convert.ToInt32(Get<object>(GET_LAST_DOCUMENT_ID));
		}

		internal object GetLastDocumentId(object documentTypeId, int year)
		{
			// Returned as object because the query yields NULL when no document of that type falls
			// in that year.
			return Get<object>(GET_LAST_DOCUMENT_ID_BY_DOCUMENT_TYPE_AND_YEAR, new[] {
				new QueryParameter("DocumentTypeId", documentTypeId),
				new QueryParameter("Year", year)
			});
		}

		public int GetNumberOfInventoryCounts()
		{
			return Convert.ToInt32(Get<object>(GET_NUMBER_OF_INVENTORY_COUNTS));
		}

		public void SetPaidStatus(object documentId, PaidStatus status)
		{
			// Changes only the paid status and DateUpdated, leaving items and payments untouched.
			Execute(UPDATE_PAID_STATUS, new[] {
				new QueryParameter("Id", documentId),
				new QueryParameter("Status", (int)status),
				new QueryParameter("DateUpdated", DateTime.Now),
			});
		}

		public IEnumerable<EntityDate> GetLastPurchaseDate(IEnumerable<object> productIds)
		{
			// Returns at most one row per product id, and none for products without a type id 1
			// document.
			return GetList(SELECT_LAST_PURCHASE_DATES,
						QueryParameter.Single("Ids", productIds),
						entityDateRowMapper);
		}

		public bool TaxExistsInDocuments(object taxId)
		{
			// True as soon as any document item references the tax.
			return Get<bool>(TAX_EXISTS_IN_DOCUMENTS, QueryParameter.Single("Id", taxId));
		}

		public IEnumerable<TaxAmount> GetDocumentTaxes(object id)
		{
			// One row per distinct tax on the document's items, with the summed amount.
			return GetList(GET_DOCUMENT_TAX_AMOUNTS, QueryParameter.Single("Id", id), taxAmountRowMapper);
		}

		internal void CloseOpenPayments(ZReport report)
		{
			// Links all payments still without a report to this report, which takes them out of
			// later CloseOpenPayments calls.
			Execute(CLOSE_OPEN_PAYMENTS, QueryParameter.Single("Id", report.Id));
		}
	}
}
