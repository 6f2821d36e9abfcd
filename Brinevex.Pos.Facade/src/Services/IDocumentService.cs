using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Contract for sales, purchase and inventory-count documents, their numbering, payment types
    /// and shift reports.
    /// </summary>
    public interface IDocumentService
    {
        /// <summary>
        /// Returns document category that represents 'Document' category
        /// </summary>
        DocumentCategory SalesDocumentCategory { get; }

        /// <summary>
        /// Gets all payment types.
        /// </summary>
        IEnumerable<PaymentType> GetPaymentTypes();

        /// <summary>
        /// Saves the payment type.
        /// </summary>
        /// <param name="paymentType">Payment type.</param>
        void SavePaymentType(PaymentType paymentType);

        /// <summary>
        /// Deletes the payment type.
        /// </summary>
        /// <param name="paymentType">Payment type.</param>
        void DeletePaymentType(PaymentType paymentType);

        /// <summary>
        /// Insert new document
        /// </summary>
        /// <param name="document">Document</param>
        void InsertDocument(Document document);

        /// <summary>
        /// Determines if tax is used on any document
        /// </summary>
        bool IsTaxUsed(object taxId);

        /// <summary>
        /// Persists changes to a document that was already inserted; new documents go through
        /// InsertDocument.
        /// </summary>
        void UpdateDocument(Document document);

        /// <summary>
        /// Creates a separate manufacture document for one item of the given parent document.
        /// </summary>
        void CreateManufactureDocument(Document parentDocument, DocumentItem item);

        /// <summary>
        /// Returns shift reports without a date filter; the overload taking a date narrows them to
        /// one day.
        /// </summary>
        IEnumerable<ShiftReport> GetShiftReports();

        /// <summary>
        /// Returns payment type with specified shortuct key or null otherwise.
        /// </summary>
        /// <param name="shortcutKey">Shortcut key.</param>
        PaymentType GetPaymentTypeByShortcutKey(string shortcutKey);

        /// <summary>
        /// Get all documents for report.
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="start">Start date</param>
        /// <param name="end">End date</param>
        /// <returns>Documents</returns>
        IEnumerable<Document> GetDocuments(User user, CashRegister cashRegister, DateTime start, DateTime end);

        /// <summary>
        /// Get all documents for report.
        /// </summary>
        /// <param name="cashRegister">Cash register</param>
        /// <param name="start">Start date</param>
        /// <param name="end">End date</param>
        /// <returns>Documents</returns>
        IEnumerable<Document> GetDocuments(CashRegister cashRegister, DateTime start, DateTime end);

        /// <summary>
        /// Gets the documents.
        /// </summary>
        /// <param name="search">Search parameters.</param>
        IEnumerable<Document> GetDocuments(DocumentSearchParameters search);

        /// <summary>
        /// Get all shift reports that contain data from documents with specified date.
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>List of shift reports</returns>
        IEnumerable<ShiftReport> GetShiftReports(DateTime date);

        /// <summary>
        /// Returns the shift report for one user, with the id passed as an untyped key.
        /// </summary>
        ShiftReport GetShiftReport(object userId);

        /// <summary>
        /// Returns per-user totals for the given date rather than per-shift reports.
        /// </summary>
        IEnumerable<ShiftReport> GetUserTotalShiftReports(DateTime date);

        /// <summary>
        /// Clocks out every listed user on the given cash register in one call.
        /// </summary>
        void ClockOut(CashRegister cashRegister, IEnumerable<object> usersIds);

        /// <summary>
        /// Reassigns the customer on an existing document.
        /// </summary>
        void ChangeCustomer(Document document, Customer customer);

        /// <summary>
        /// Cash receipts are numbered apart from other document numbers.
        /// </summary>
        string GetNextCashReceiptNumber();

        /// <summary>
        /// Delete document.
        /// </summary>
        /// <param name="document">Document</param>
        void DeleteDocument(Document document);

        /// <summary>
        /// Loads one document by its untyped id.
        /// </summary>
        Document GetDocument(object id);

        /// <summary>
        /// Get next document number.
        /// </summary>
        /// <param name="document">Document</param>
        /// <returns>Document number</returns>
        string GetNextDocumentNumber(Document document);

        /// <summary>
        /// Lists the categories that group document types, such as sales, purchase and inventory
        /// count.
        /// </summary>
        IEnumerable<DocumentCategory> GetDocumentCategories();

        /// <summary>
        /// Document type used for a new sale when no other type is chosen.
        /// </summary>
        DocumentType GetDefaultDocumentType();

        /// <summary>
        /// Document type used when a refund is issued.
        /// </summary>
        DocumentType GetDefaultRefundDocumentType();

        /// <summary>
        /// Get all document types.
        /// </summary>
        /// <returns>Document types</returns>
        IEnumerable<DocumentType> GetDocumentTypes();

        /// <summary>
        /// Highest document id across all types.
        /// </summary>
        int GetLastDocumentId();

        /// <summary>
        /// Last id for one document type within a single year, so numbering can run per type and
        /// year.
        /// </summary>
        object GetLastDocumentId(object documentTypeId, int year);

        /// <summary>
        /// Category holding purchase documents.
        /// </summary>
        DocumentCategory GetPurchaseDocumentCategory();

        /// <summary>
        /// Category holding inventory count documents.
        /// </summary>
        DocumentCategory GetInventoryCountDocumentCategory();

        /// <summary>
        /// Count of inventory count documents stored.
        /// </summary>
        int GetNumberOfInventoryCounts();

        /// <summary>
        /// Changes only the paid status, without loading or saving the whole document.
        /// </summary>
        void SetPaidStatus(object id, PaidStatus status);

        /// <summary>
        /// Counter used when numbering default sales documents.
        /// </summary>
        int GetDefaultSalesDocumentCounter();

        /// <summary>
        /// Stores the counter that GetDefaultSalesDocumentCounter reads back.
        /// </summary>
        void SaveDefaultDocumentCounter(int counter);

        /// <summary>
        /// Returns one date per product id, the last time that product was purchased.
        /// </summary>
        IEnumerable<EntityDate> GetLastPurchaseDate(IEnumerable<object> productIds);
        /// <summary>
        /// Tax amounts totalled per tax for one document.
        /// </summary>
        IEnumerable<TaxAmount> GetDocumentTaxes(object id);
    }
}
