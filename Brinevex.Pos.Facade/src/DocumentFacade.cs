/*
 * Gives one shared instance for document, payment-type, category, counter and shift-report
 * operations, most of them forwarded directly to a document service resolved from the container on
 * first use. Saving is the exception: Save picks a named create or update workflow, and
 * RunDocumentWorkflow stores the document in the workflow's "Document" variable, attaches error
 * and completion handlers, runs it, and gathers any error and messages into a SaveDocumentResult.
 * On completion a DocumentSavedEvent is published with the payload. Per-user listing and
 * closing-day reports read the current user and the business day from Session.
 */
namespace Brinevex.Pos.Facade
{
    using Core;
    using Core.Models;
    using Services;
    using System;
    using System.Collections.Generic;
    using Brinevex.Modularity.Infrastructure;
    using Brinevex.Workflow;

    public class DocumentFacade : Singleton<DocumentFacade>
    {
        /// <summary>
        /// Null until DocumentService is first read. If the container yields null, it stays null
        /// and resolution is tried again on the next access.
        /// </summary>
        private IDocumentService _documentService;

        private IDocumentService DocumentService
        {
            get
            {
                if (_documentService == null)
                {
                    _documentService = BrinevexContainer.Resolve<IDocumentService>();
                }

                return _documentService;
            }
        }

        public PaymentType GetPaymentTypeByShortcutKey(string shortcutKey)
        {
            return DocumentService.GetPaymentTypeByShortcutKey(shortcutKey);
        }

        public IEnumerable<PaymentType> GetPaymentTypes()
        {
            return DocumentService.GetPaymentTypes();
        }

        public void SavePaymentType(PaymentType paymentType)
        {
            DocumentService.SavePaymentType(paymentType);
        }

        public SaveDocumentResult Save(DocumentPayload payload)
        {
            // A document with no Id has never been stored, so it goes through the create workflow;
            // any other goes through update.
            if (payload.Document.Id == null)
            {
                return RunDocumentWorkflow("Brinevex.Pos.Document.Create", payload);
            }
            else
            {
                return RunDocumentWorkflow("Brinevex.Pos.Document.Update", payload);
            }
        }

        public void DeletePaymentType(PaymentType paymentType)
        {
            DocumentService.DeletePaymentType(paymentType);
        }

        public void CreateManufactureDocument(Document parentDocument, Core.Models.DocumentItem item)
        {
            DocumentService.CreateManufactureDocument(parentDocument, item);
        }

        public IEnumerable<Document> GetDocuments(CashRegister cashRegister, DateTime start, DateTime end, bool allUsers)
        {
            // Without allUsers, results are limited to the user held in the current session.
            if (allUsers)
            {
                return DocumentService.GetDocuments(cashRegister, start, end);
            }
            else
            {
                return DocumentService.GetDocuments(Session.Get<User>(), cashRegister, start, end);
            }
        }

        public IEnumerable<Document> GetDocuments(DocumentSearchParameters search)
        {
            return DocumentService.GetDocuments(search);
        }

        public ShiftReport GetShiftReport(object userId)
        {
            return DocumentService.GetShiftReport(userId);
        }

        public void SetPaidStatus(object id, PaidStatus status)
        {
            DocumentService.SetPaidStatus(id, status);
        }

        public IEnumerable<ShiftReport> GetUserClosingDayReports()
        {
            // Reports cover the business day currently held in the session, so the result follows
            // that day as it changes.
            return DocumentService.GetUserTotalShiftReports(Session.BusinessDay);
        }

        public IEnumerable<EntityDate> GetLastPurchaseDates(List<object> ids)
        {
            return DocumentService.GetLastPurchaseDate(ids);
        }

        public void ChangeCustomer(Document document, Customer customer)
        {
            DocumentService.ChangeCustomer(document, customer);
        }

        public string GetNextCashReceiptNumber()
        {
            return DocumentService.GetNextCashReceiptNumber();
        }

        public Document GetDocument(object id)
        {
            return DocumentService.GetDocument(id);
        }

        public void DeleteDocument(Document document)
        {
            DocumentService.DeleteDocument(document);
        }

        public IEnumerable<DocumentCategory> GetDocumentCategories()
        {
            return DocumentService.GetDocumentCategories();
        }

        public DocumentCategory GetInventoryCountDocumentCategory()
        {
            return DocumentService.GetInventoryCountDocumentCategory();
        }

        public DocumentCategory GetPurchaseDocumentCategory()
        {
            return DocumentService.GetPurchaseDocumentCategory();
        }

        /// <summary>
        /// Returns the service's default sales document counter; SaveDefaultDocumentCounter below
        /// writes through the same service.
        /// </summary>
        public int GetCurrentSalesDocumentNumber()
        {
            return DocumentService.GetDefaultSalesDocumentCounter();
        }

        public void SaveDefaultDocumentCounter(int counter)
        {
            DocumentService.SaveDefaultDocumentCounter(counter);
        }

        /// <summary>
        /// The checks short-circuit from left to right, so the service is asked for the purchase
        /// category only when the stock direction is In. For example, an In type in the purchase
        /// category with any price type other than CostPrice yields false.
        /// </summary>
        public bool IsPurchase(DocumentType documentType)
        {
            // All three must hold: stock is created, the category matches the purchase category by
            // Id, and prices are buying prices.
            return documentType.StockDirection == StockDirection.In &&
                documentType.DocumentCategory.Id.Equals(DocumentService.GetPurchaseDocumentCategory().Id) &&
                documentType.PriceType == PriceType.CostPrice;
        }

        private static SaveDocumentResult RunDocumentWorkflow(string workflowName, DocumentPayload payload)
        {
            // Shared by both local handlers, which fill it in while the workflow runs. It is
            // returned as it is even when neither handler fired.
            var result = new SaveDocumentResult();

            // Only the inner exception is kept; the workflow's own wrapper is dropped.
            void onError(WorkflowContext sender, WorkflowExceptionEventArgs e)
            {
                result.Error = e.InnerException;
            }

            // The workflow is disposed when this block ends, which is after Run has returned.
            using (var workflow = WorkflowManager.GetInstance(workflowName))
            {
                // Handlers unsubscribe themselves so the disposed workflow holds no references to
                // this call's closures.
                void onCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
                {
                    workflow.Error -= onError;
                    workflow.Completed -= onCompleted;

                    var document = workflow.GetVariable<Document>("Document");

                    // The event is raised only on completion, so listeners never see a document
                    // whose save failed.
                    Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<DocumentSavedEvent>().Publish(payload);

                    // Copied after the event is published, so it holds the payload's messages as
                    // they stand at that point.
                    result.Messages = payload.Messages;
                }

                // The document is put into the workflow's variables before Run so the workflow has
                // it to work on.
                workflow.SetVariable("Document", payload.Document);
                // onError is removed only inside onCompleted, so if the workflow errors without
                // completing, the handler stays attached until the workflow is disposed.
                workflow.Error += onError;
                workflow.Completed += onCompleted;

                // The result is read after Run returns, so Error and Messages are set only if the
                // handlers fire before then.
                workflow.Run();
            }

            return result;
        }
    }
}
