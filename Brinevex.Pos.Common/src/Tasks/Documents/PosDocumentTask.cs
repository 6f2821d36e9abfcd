/*
 * Turns the current order and the PAYMENTS variable into a new document, validates it and saves it
 * through the document facade as a cash-register document. CreateDocumentFromOrder fills in the
 * header, sets a due date for unpaid documents, copies the items and removes change from overpaid
 * payments. On success the document is added to the context and the workflow moves forward. A
 * blocking validation failure, a save error or an exception sends it back.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class PosDocumentTask : BrinevexWorkflowTask
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This field is static, so it is shared by all instances and filled on the first
        /// GetDocumentType call.
        /// </summary>
        private static DocumentType defaultDocumentType;

        public override bool AcceptsBack => false;

        public override void Execute()
        {
            // The payments are replaced by their Clone results, so the amount changes made later
            // act on those results. If GetVariable returns null, Select throws here, outside the
            // try block.
            var payments = Context.GetVariable<IEnumerable<Payment>>("PAYMENTS").Select(x => x.Clone() as Payment).ToList();

            try
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Creating document from order.");
                }

                var order = Order.GetSummary(false);

                Order.CopyPropertiesTo(order);

                var document = CreateDocumentFromOrder(order, payments);

                var validationResult = ModelValidator.Validate(document);

                // A result that is invalid but can be ignored still goes on to be saved. Only a
                // failure that cannot be ignored shows the dialog and goes back.
                if (!validationResult.IsValid && !validationResult.CanIgnore)
                {
                    logger.Error("Document validation failed. Document will not be created.");

                    BrinevexContainer.Resolve<IDialogService>().ShowDialog(validationResult.Message, validationResult.Error, System.Windows.MessageBoxButton.OK, DialogType.Error);

                    ChooseTransition(TransitionType.Back);
                }
                else
                {
                    var saveResult = Singleton<DocumentFacade>.Instance.Save(new DocumentPayload(document, DocumentSource.CashRegister));

                    if (!saveResult.HasErrors)
                    {
                        // The document is added under "Document", the key that DocumentTaskBase
                        // and the runner's completion handler read.
                        Context.Variables.Add(new WorkflowVariable("Document", document));

                        if (document != null && logger.IsDebugEnabled)
                        {
                            logger.Debug($"Document {document.Number} created successfully.");
                        }

                        ChooseTransition();
                    }
                    else
                    {
                        Context.OnError(this, saveResult.Error);

                        ChooseTransition(TransitionType.Back);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Context.OnError(this, ex);

                ChooseTransition(TransitionType.Back);
            }
        }

        /// <summary>
        /// Any exception is logged and rethrown, so Execute's catch block reports it and routes
        /// back.
        /// </summary>
        private Document CreateDocumentFromOrder(Order order, IEnumerable<Payment> payments)
        {
            try
            {
                var documentType = GetDocumentType();

                // PaidStatus is Paid only when every payment's type has MarkAsPaid set. With no
                // payments at all, All returns true and the document is Paid. Customer falls back
                // to the facade's default customer.
                var doc = new Document()
                {
                    OrderNumber = order.OrderNumber,
                    Total = order.Total,
                    DateCreated = DateTime.Now,
                    DateUpdated = DateTime.Now,
                    StockDate = DateTime.Now,
                    DocumentType = documentType,
                    User = Session.Get<User>(),
                    Date = Session.BusinessDay,
                    CashRegister = Singleton<OrderFacade>.Instance.GetCashRegister(),
                    Warehouse = documentType.Warehouse,
                    Customer = order.Customer ?? Singleton<CustomerFacade>.Instance.DefaultCustomer,
                    ReferenceDocumentNumber = Context.GetVariable<string>("ReferenceDocumentNumber"),
                    Discount = order.Discount,
                    PaidStatus = payments.All(x => x.PaymentType.MarkAsPaid) ? PaidStatus.Paid : PaidStatus.Unpaid,
                };

                // Only unpaid documents get a due date. It is the business day's date plus the
                // customer's DueDatePeriod when that is positive, otherwise plus the application
                // default; a period of 14 gives the business date plus 14 days.
                if (doc.PaidStatus == PaidStatus.Unpaid)
                {
                    if (doc.Customer != null && doc.Customer.DueDatePeriod > 0)
                    {
                        doc.DueDate = Session.BusinessDay.Date.AddDays(doc.Customer.DueDatePeriod);
                    }
                    else
                    {
                        doc.DueDate = Session.BusinessDay.Date.AddDays(ApplicationData.Instance.DefaultDueDate);
                    }
                }

                doc.Items = new List<DocumentItem>(order.Select(x => GetItem(x)));

                var paymentsTotal = payments.Sum(x => x.Amount);

                if (paymentsTotal > doc.Total)
                {
                    var changeGiven = paymentsTotal - doc.Total;

                    // Fix amount for each payment (remove change from payment)
                    foreach (var item in payments.Where(x => x.PaymentType.IsChangeAllowed).OrderBy(x => x.Amount))
                    {
                        var valueToRemoveFromItem = item.Amount;

                        if (changeGiven > 0)
                        {
                            paymentsTotal -= changeGiven;

                            // A payment smaller than the remaining change is set to zero, and the
                            // rest of the change carries over to the next payment.
                            if (valueToRemoveFromItem >= changeGiven)
                            {
                                item.Amount -= changeGiven;
                                changeGiven = 0;
                            }
                            else
                            {
                                item.Amount = 0;
                                changeGiven -= valueToRemoveFromItem;
                            }
                        }
                        else if (paymentsTotal <= doc.Total)
                        {
                            break;
                        }
                        else
                        {
                            item.Amount = 0;
                        }
                    }
                }

                if (payments.Count() > 1)
                {
                    payments = payments.OrderBy(x => x.PaymentType.Id).ThenByDescending(x => x.Amount);
                }
                else if (payments.Count() == 1)
                {
                    // A single payment is always set to the order total, whichever way it differs.
                    // For example, a lone payment of 120 against a total of 100 is recorded as
                    // 100.
                    var onlyPayment = payments.First();

                    if (onlyPayment.Amount != order.Total)
                    {
                        onlyPayment.Amount = order.Total;
                    }
                }

                doc.Payments = payments.ToList();

                return doc;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                throw;
            }
        }

        /// <summary>
        /// The method is virtual so a subclass can supply another type. The first result is kept in
        /// the static field for the life of the process.
        /// </summary>
        protected virtual DocumentType GetDocumentType()
        {
            if (defaultDocumentType == null)
            {
                defaultDocumentType = BrinevexContainer.Resolve<IDocumentService>().GetDefaultDocumentType();
            }

            return defaultDocumentType;
        }

        /// <summary>
        /// The order item's taxes are appended to the Taxes list of the new document item.
        /// </summary>
        private DocumentItem GetItem(OrderItem item)
        {
            var documentItem = new DocumentItem();

            documentItem.Price = item.Price;
            documentItem.Product = item.Product;
            documentItem.Quantity = item.Quantity;
            documentItem.Discount = item.Discount;
            documentItem.Taxes.AddRange(item.Taxes);

            return documentItem;
        }
    }
}
