using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// One document being edited: its items and payments, customer or supplier and discount. A
    /// new document shows the number it will get; saving runs the document workflows
    /// (DocumentFacade.Save).
    /// </summary>
    public class DocumentViewModel : ViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<DocumentViewModel>();

        private Document _document;
        private DocumentItem _selectedItem;
        private Payment _selectedPayment;
        private string _searchCustomersText;
        private bool _hasChanges;
        private bool _isMaximized;

        public Document Document
        {
            get { return _document; }
            set
            {
                _document = value;

                if (value.Id == null)
                {
                    value.Number = BrinevexContainer.Resolve<IDocumentService>().GetNextDocumentNumber(value);
                }

                HasChanges = false;
                OnPropertyChanged(string.Empty);
            }
        }

        public DocumentItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public Payment SelectedPayment
        {
            get { return _selectedPayment; }
            set
            {
                _selectedPayment = value;
                OnPropertyChanged(nameof(SelectedPayment));
            }
        }

        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                _hasChanges = value;
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public bool IsMaximized
        {
            get { return _isMaximized; }
            set
            {
                _isMaximized = value;
                OnPropertyChanged(nameof(IsMaximized));
            }
        }

        public DateTime StockDate
        {
            get { return Document.StockDate; }
            set
            {
                Document.StockDate = value;
                HasChanges = true;
                OnPropertyChanged(nameof(StockDate));
            }
        }

        /// <summary>
        /// The tax of the document's items, from the tax handler's summary, as the document's
        /// TotalBeforeTax takes it.
        /// </summary>
        public decimal TotalTax => Document == null ? 0 : TaxHandlerResolver.GetInstance().GetSummary(Document, Document.Items).TotalTax;

        public List<DiscountApplyRuleViewModel> DiscountApplyRules { get; } =
            Enum.GetValues(typeof(DiscountApplyRule)).Cast<DiscountApplyRule>().Select(x => new DiscountApplyRuleViewModel(x)).ToList();

        /// <summary>
        /// Customers, and suppliers too for a document that takes stock in, filtered by the
        /// searched name.
        /// </summary>
        public IEnumerable<Customer> Customers
        {
            get
            {
                var isIn = Document?.DocumentType?.StockDirection == StockDirection.In;
                var customers = Singleton<CustomerFacade>.Instance.GetEnabledCustomers(isIn, true);

                return string.IsNullOrEmpty(SearchCustomersText) ? customers : customers.Where(x => x.Name?.IndexOf(SearchCustomersText, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        public string SearchCustomersText
        {
            get { return _searchCustomersText; }
            set
            {
                _searchCustomersText = value;
                OnPropertyChanged(nameof(SearchCustomersText));
                OnPropertyChanged(nameof(Customers));
            }
        }

        /// <summary>
        /// A line for the product: one piece at its cost for a purchase, at its price otherwise,
        /// with the product's taxes; a stock count expects the current stock, as the stock tab's
        /// quick inventory does.
        /// </summary>
        public DocumentItem CreateItem(Product product)
        {
            var isPurchase = Singleton<DocumentFacade>.Instance.IsPurchase(Document.DocumentType);

            return new DocumentItem
            {
                Product = product,
                Quantity = 1,
                ExpectedQuantity = Document.IsInventoryCount ? BrinevexContainer.Resolve<IStockService>()?.GetStockQuantity(product.Uid, Document.Warehouse.Uid) ?? 0 : 0,
                Price = isPurchase ? product.Cost : product.Price,
                Taxes = new TaxList(product.Taxes)
            };
        }

        public virtual void AddItem(DocumentItem item)
        {
            Document.Items.Add(item);
            SelectedItem = item;
            OnItemsChanged();
        }

        public virtual void UpdateItem(DocumentItem item)
        {
            var index = Document.Items.IndexOf(SelectedItem);

            if (index < 0)
            {
                return;
            }

            Document.Items[index] = item;
            SelectedItem = item;
            OnItemsChanged();
        }

        public virtual void RemoveItem(DocumentItem item)
        {
            if (Document.Items.Remove(item))
            {
                SelectedItem = null;
                OnItemsChanged();
            }
        }

        public void AddPayment(Payment payment)
        {
            Document.Payments.Add(payment);
            SelectedPayment = payment;
            HasChanges = true;
        }

        public void UpdatePayment(Payment payment)
        {
            var index = Document.Payments.IndexOf(SelectedPayment);

            if (index >= 0)
            {
                Document.Payments[index] = payment;
                SelectedPayment = payment;
                HasChanges = true;
            }
        }

        protected virtual void OnItemsChanged()
        {
            Document.Total = TaxHandlerResolver.GetInstance().GetSummary(Document, Document.Items).Total;
            HasChanges = true;
            OnPropertyChanged(nameof(Document));
            OnPropertyChanged(nameof(TotalTax));
        }

        /// <summary>
        /// Saves through the document workflows; a refusal is shown and false returned.
        /// </summary>
        public bool Save()
        {
            try
            {
                Document.Total = TaxHandlerResolver.GetInstance().GetSummary(Document, Document.Items).Total;
                Document.PaymentTypesNames = string.Join(", ", Document.Payments.Select(x => x.PaymentType?.Name).Distinct());

                var result = Singleton<DocumentFacade>.Instance.Save(new DocumentPayload(Document, DocumentSource.Management));

                if (result.HasErrors)
                {
                    ShowNotification(result.Error.Message, NotificationMessageType.Error);
                    return false;
                }

                HasChanges = false;
                ShowNotification(TranslationService.GetTranslation("Management.Documents.Document.Saved"), NotificationMessageType.Success);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                ShowNotification(ex.Message, NotificationMessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// For a purchase, copies of the products whose cost differs from what the document paid
        /// for them (before tax, after discount), with that cost.
        /// </summary>
        public List<Product> GetChangedCostPrices()
        {
            if (!Singleton<DocumentFacade>.Instance.IsPurchase(Document.DocumentType))
            {
                return new List<Product>();
            }

            return Document.Items.Where(x => x.Product != null && x.PriceBeforeTaxWithDiscount != x.Product.Cost)
                .GroupBy(x => x.Product.Id).Select(x => x.Last())
                .Select(x =>
                {
                    var product = (Product)x.Product.Clone();
                    product.Cost = x.PriceBeforeTaxWithDiscount;
                    return product;
                }).ToList();
        }

        /// <summary>
        /// Stores the products' new cost; the sale price follows it (keeping the markup) or the
        /// markup does (keeping the price), as the documents' settings say. Listeners learn of
        /// each change (CostPriceChangedEvent).
        /// </summary>
        public void ChangeCostPrices(IEnumerable<Product> products)
        {
            foreach (var product in products)
            {
                if (Configuration<Config>.Instance.UpdateSalePriceOnCostPriceChange)
                {
                    product.Price = product.GetSalePriceBasedOnCostAndMarkup(product.Cost);

                    if (product.IsTaxInclusivePrice && product.Taxes.Any())
                    {
                        product.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(product.Price, product.Taxes);
                    }
                }
                else
                {
                    product.Markup = product.GetMarkupFromCostAndSalePrice(product.Cost);
                }

                BrinevexContainer.Resolve<IProductService>().Save(product);

                Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<CostPriceChangedEvent>().Publish(new CostPricePayload(product));
            }
        }

        /// <summary>
        /// Starts a new document of the same type and date, as "save and new" does.
        /// </summary>
        public void ResetDocument()
        {
            Document = new Document
            {
                DocumentType = Document.DocumentType,
                Date = DateTime.Today,
                DueDate = DateTime.Today,
                StockDate = DateTime.Now,
                User = Session.Get<User>(),
                Warehouse = Document.Warehouse,
                PaidStatus = Document.PaidStatus
            };
        }

        /// <summary>
        /// A new document of the same type that refers to this one, with a copy of its items.
        /// </summary>
        public Document CreateReferenceDocument()
        {
            return new Document
            {
                DocumentType = Document.DocumentType,
                ReferenceDocumentNumber = Document.Number,
                Customer = Document.Customer,
                Date = DateTime.Today,
                DueDate = DateTime.Today,
                StockDate = DateTime.Now,
                User = Session.Get<User>(),
                Warehouse = Document.Warehouse,
                Items = Document.Items.Select(x => { var item = (DocumentItem)x.Clone(); item.Id = null; return item; }).ToList()
            };
        }
    }
}
