/*
 * Stores and reads documents through repositories created by the base service, and keeps a
 * numbering counter per document type and year in step with inserts and deletes. A number is built
 * by reading the counter, adding one and passing it to the registered IDocumentNumberService; the
 * counter itself is raised only after the insert. Deleting the newest document of its type and
 * year steps the counter back by one. Document types, categories and the default sale and refund
 * types are loaded on first use and kept for the instance, so later changes to those tables are
 * not seen by an existing service. Payment types and shift reports pass straight through to their
 * repositories, except that a constraint failure on deleting a payment type becomes a
 * DataViolationException.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Brinevex.Storage.Local.Services
{
    /// <summary>
    /// Documents, their yearly numbering counters, payment types and shift reports. Types and
    /// categories are cached for the service's lifetime.
    /// </summary>
    public class DocumentService : LocalService, IDocumentService
    {
        /// <summary>
        /// Every constructor replaces these initializer instances with ones created through
        /// InitializeRepository.
        /// </summary>
        private PaymentTypeRepository paymentTypeRepository = new PaymentTypeRepository();
        private DocumentRepository documentRepository = new DocumentRepository();
        private CounterRepository counterRepository = new CounterRepository();
        private DocumentTypeRepository documentTypeRespository = new DocumentTypeRepository();

        /// <summary>
        /// Both stay null until the first GetDocumentTypes or GetDocumentCategories call; after
        /// that the same loaded sequence is returned on every call.
        /// </summary>
        private IEnumerable<DocumentType> _documentTypes;
        private IEnumerable<DocumentCategory> _documentCategories;

        /// <summary>
        /// Filled on first use from the cached type list and then reused.
        /// </summary>
        private DocumentType _defaultDocumentType;
        private DocumentType _defaultRefundDocumentType;

        private DocumentCategory _salesDocumentCategory;
        /// <summary>
        /// Resolved once from the cached categories and then held for the service lifetime.
        /// </summary>
        public DocumentCategory SalesDocumentCategory
        {
            get
            {
                if (_salesDocumentCategory == null)
                {
                    // Category ids are fixed: 1 purchase, 2 sales, 3 inventory count. First throws
                    // if the row is missing.
                    _salesDocumentCategory = GetDocumentCategories().First(x => x.Id.Equals(2L));
                }

                return _salesDocumentCategory;
            }
        }

        private DocumentCategory _inventoryCountDocumentCategory;
        public DocumentCategory InventoryCountDocumentCategory
        {
            get
            {
                if (_inventoryCountDocumentCategory == null)
                {
                    // Equals compares the boxed id with a boxed long 3, so an id stored as a boxed
                    // int 3 would not match and First would throw.
                    _inventoryCountDocumentCategory = GetDocumentCategories().First(x => x.Id.Equals(3L));
                }

                return _inventoryCountDocumentCategory;
            }
        }

        private DocumentCategory _purchaseDocumentCategory;
        public DocumentCategory PurchaseDocumentCategory
        {
            get
            {
                if (_purchaseDocumentCategory == null)
                {
                    // Purchase category, id 1; like the other two properties, First throws if it
                    // is absent.
                    _purchaseDocumentCategory = GetDocumentCategories().First(x => x.Id.Equals(1L));
                }

                return _purchaseDocumentCategory;
            }
        }

        public DocumentService()
        {
            InitializeService();
        }

        public DocumentService(string dataFile) : base(dataFile)
        {
            InitializeService();
        }

        private void InitializeService()
        {
            InitializeRepositories();
        }

        private void InitializeRepositories()
        {
            // Created through InitializeRepository, which the constructor overloads reach after
            // the base constructor they chose has run.
            paymentTypeRepository = InitializeRepository<PaymentTypeRepository>();
            documentRepository = InitializeRepository<DocumentRepository>();
            counterRepository = InitializeRepository<CounterRepository>();
            documentTypeRespository = InitializeRepository<DocumentTypeRepository>();
        }

        public void ChangeCustomer(Document document, Customer customer)
        {
            // Passes both objects straight to the repository.
            documentRepository.SetCustomer(document, customer);
        }

        public void ClockOut(CashRegister cashRegister, IEnumerable<object> usersIds)
        {
            // Only the user ids reach the repository; the cash register argument is not used.
            documentRepository.ClockOut(usersIds);
        }

        public void InsertDocument(Document document)
        {

            // Number cannot be empty or imported
            if (!document.IsImported || string.IsNullOrEmpty(document.Number))
            {
                // A number is assigned to every document that is not imported, and to an imported
                // one only when it arrives without a number; an imported document numbered "A-17"
                // keeps it, while a new sale's own number is overwritten.
                document.Number = GetNextDocumentNumber(document);
            }

            // The insert runs before the counter is raised, so if it throws the counter is
            // unchanged and the same number is offered again on the next attempt.
            documentRepository.Insert(document);

            // The counter is incremented even for imported documents that kept their number.
            counterRepository.Increment(GetCounterName(document));
        }

        public void UpdateDocument(Document document)
        {
            // Only the document row is written; the counter is not touched, so the number is kept
            // as it is.
            documentRepository.Update(document);
        }

        public void CreateManufactureDocument(Document parentDocument, DocumentItem item)
        {
        }

        public void DeleteDocument(Document document)
        {
            // Read before deleting, so the comparison below sees the last id as it was with this
            // document present.
            var lastDocument = GetLastDocumentId(document.DocumentType.Id, document.Date.Year);

            // The counter rollback below depends on this delete having happened first.
            documentRepository.Delete(document.Id);

            // Rollback counter

            if (document.Id.Equals(lastDocument))
            {
                // The counter name comes from the document's type code and date year, the same
                // name its number was built from.
                var counterName = GetCounterName(document);
                var value = counterRepository.GetValue(counterName);

                // Example: counter at 42 and the deleted document is the last one of its type and
                // year, so the counter drops to 41 and the next insert is numbered from 42 again.
                // Deleting an older document leaves the counter, leaving a gap.
                counterRepository.SetCounter(counterName, value - 1);
            }
        }

        public IEnumerable<Document> GetDocuments(User user, CashRegister cashRegister, DateTime start, DateTime end)
        {
            // Restricted to the sales category and to the given user's documents within the date
            // range; the cash register argument is not used.
            return GetDocuments(new DocumentSearchParameters
            {
                User = user,
                Start = start,
                End = end,
                DocumentCategory = SalesDocumentCategory
            });
        }

        /// <summary>
        /// The cash register argument is not used in the search.
        /// </summary>
        public IEnumerable<Document> GetDocuments(CashRegister cashRegister, DateTime start, DateTime end)
        {
            // Same sales search without a user filter, so documents from all users in the range
            // are returned.
            return GetDocuments(new DocumentSearchParameters
            {
                Start = start,
                End = end,
                DocumentCategory = SalesDocumentCategory
            });
        }

        public IEnumerable<Document> GetDocuments(DocumentSearchParameters search)
        {
            return documentRepository.Search(search);
        }

        public Document GetDocument(object id)
        {
            return documentRepository.GetById(id);
        }

        public string GetNextCashReceiptNumber()
        {
            // Increments and returns in one step, so each call consumes a receipt number.
            var counter = counterRepository.Increment("Cash.Receipt");

            return counter.ToString();
        }

        public IEnumerable<PaymentType> GetPaymentTypes()
        {
            return paymentTypeRepository.All();
        }

        public void SavePaymentType(PaymentType paymentType)
        {
            // A null Id marks a new payment type; any other id updates the existing row.
            if (paymentType.Id == null)
            {
                paymentTypeRepository.Insert(paymentType);
            }
            else
            {
                paymentTypeRepository.Update(paymentType);
            }
        }

        public void DeletePaymentType(PaymentType paymentType)
        {
            try
            {
                paymentTypeRepository.Delete(paymentType.Id);
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // SQLite error code 19 is a constraint violation, raised when the payment type is
                // still referenced.
                if (ex.ErrorCode == (int)System.Data.SQLite.SQLiteErrorCode.Constraint)
                {
                    throw new Brinevex.Pos.Core.Exceptions.DataViolationException();
                }

                // Any SQLite error other than a constraint violation is rethrown.
                throw ex;
            }
        }

        public ShiftReport GetShiftReport(object userId)
        {
            // Passed through for one user.
            return documentRepository.GetShiftReport(userId);
        }

        public IEnumerable<ShiftReport> GetShiftReports()
        {
            return documentRepository.GetShiftReports();
        }

        public IEnumerable<ShiftReport> GetShiftReports(DateTime date)
        {
            return documentRepository.GetShiftReports(date);
        }

        /// <summary>
        /// Runs the same query as GetShiftReports(date).
        /// </summary>
        public IEnumerable<ShiftReport> GetUserTotalShiftReports(DateTime date)
        {
            // Returns the same results as GetShiftReports(date).
            return documentRepository.GetShiftReports(date);
        }

        public string GetNextDocumentNumber(Document document)
        {
            // Reads without incrementing; InsertDocument increments only after the insert. For a
            // counter at 41 the number is built from 42.
            var counter = counterRepository.GetValue(GetCounterName(document.DocumentType, document.Date));
            // The increment is local only; the stored counter is not changed here, so two calls
            // without an insert give the same number.
            counter++;

            // The number format comes from the registered IDocumentNumberService.
            return BrinevexContainer.Resolve<IDocumentNumberService>().GetNextDocumentNumberFor(document, (int)counter);
        }

        public override void Dispose(bool disposing)
        {
            // The base class is disposed before the payment type repository.
            base.Dispose(disposing);

            // Only the payment type repository is disposed here.
            paymentTypeRepository.Dispose();
        }

        public IEnumerable<DocumentCategory> GetDocumentCategories()
        {
            if (_documentCategories == null)
            {
                // The categories are loaded once per service instance, and the Sales, Purchase and
                // InventoryCount properties pick their objects out of this same cached sequence.
                _documentCategories = documentTypeRespository.GetDocumentCategories();
            }

            return _documentCategories;
        }

        public DocumentType GetDefaultDocumentType()
        {
            if (_defaultDocumentType == null)
            {
                // The default sale type is the sales category type with outgoing stock; the refund
                // type below is the incoming one.
                _defaultDocumentType = GetDocumentTypes()
                        .First(x => x.DocumentCategory.Id.Equals(2L) &&
                            x.StockDirection == StockDirection.Out);
            }

            return _defaultDocumentType;
        }

        public DocumentType GetDefaultRefundDocumentType()
        {
            if (_defaultRefundDocumentType == null)
            {
                // Same filter as the default sale type but with incoming stock; First throws if no
                // such sales type exists.
                _defaultRefundDocumentType = GetDocumentTypes()
                        .First(x => x.DocumentCategory.Id.Equals(2L) &&
                            x.StockDirection == StockDirection.In);
            }

            return _defaultRefundDocumentType;
        }

        public IEnumerable<DocumentType> GetDocumentTypes()
        {
            if (_documentTypes == null)
            {
                // Cached after the first call; GetDefaultDocumentType and
                // GetDefaultRefundDocumentType both filter this list.
                _documentTypes = documentTypeRespository.All();
            }

            return _documentTypes;
        }

        public int GetLastDocumentId()
        {
            // Returns the last id over all documents as an int, unlike the overload below, which
            // is filtered by type and year.
            return documentRepository.GetLastDocumentId();
        }

        public object GetLastDocumentId(object documentTypeId, int year)
        {
            // Returns an object that DeleteDocument compares with Equals to a document id, so the
            // rollback happens only when both carry the same boxed type.
            return documentRepository.GetLastDocumentId(documentTypeId, year);
        }

        public PaymentType GetPaymentTypeByShortcutKey(string shortcutKey)
        {
            return paymentTypeRepository.GetByShortcutKey(shortcutKey);
        }

        public DocumentCategory GetPurchaseDocumentCategory()
        {
            return PurchaseDocumentCategory;
        }

        public DocumentCategory GetInventoryCountDocumentCategory()
        {
            return InventoryCountDocumentCategory;
        }

        public int GetNumberOfInventoryCounts()
        {
            // Passed through to the repository.
            return documentRepository.GetNumberOfInventoryCounts();
        }

        public void SetPaidStatus(object id, PaidStatus status)
        {
            // Only the paid status is changed, addressed by id, without loading the document.
            documentRepository.SetPaidStatus(id, status);
        }

        public int GetDefaultSalesDocumentCounter()
        {
            // Uses today's year, so on a new year this reads a different counter.
            return Convert.ToInt32(counterRepository.GetValue(GetCounterName(GetDefaultDocumentType(), DateTime.Today)));
        }

        public void SaveDefaultDocumentCounter(int counter)
        {
            // Overwrites the current year's counter for the default sale type; setting 100 makes
            // the next default sale number be built from 101 by GetNextDocumentNumber.
            counterRepository.SetCounter(GetCounterName(GetDefaultDocumentType(), DateTime.Today), counter);
        }

        private static string GetCounterName(Document document)
        {
            // Uses the document's own date, not today, so a document dated in the previous year
            // reads and raises that year's counter.
            return GetCounterName(document.DocumentType, document.Date);
        }

        private static string GetCounterName(DocumentType documentType, DateTime date)
        {
            // One counter per document type code and year, e.g. "Document.INV.2024"; numbering
            // restarts per year.
            return string.Format("Document.{0}.{1}", documentType.Code, date.Year);
        }

        public IEnumerable<EntityDate> GetLastPurchaseDate(IEnumerable<object> productIds)
        {
            // Passed through with the given product ids.
            return documentRepository.GetLastPurchaseDate(productIds);
        }

        public bool IsTaxUsed(object taxId)
        {
            // True when the repository finds a document that uses the tax.
            return documentRepository.TaxExistsInDocuments(taxId);
        }

        public IEnumerable<TaxAmount> GetDocumentTaxes(object id)
        {
            // Passed through for the document id.
            return documentRepository.GetDocumentTaxes(id);
        }
    }
}
