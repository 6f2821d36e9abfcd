/*
 * Shared base for product-import screens. It parses imported text cells into decimals, booleans
 * and product groups, and holds the import state the view binds to: file name, parsed products,
 * result, validation and completion flags, and duplicate handling. Subclasses fill
 * ProductQuantities and then call CreateDocument. CreateDocument picks a purchase or
 * inventory-count document type, optionally reads current stock to record expected quantities, and
 * saves the document through the document facade. Tax rates are fetched from the product facade on
 * first use and kept for the life of the instance.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public abstract class ImportViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Created once for the type. GetCurrentMethod here is the static initializer of
        /// ImportViewModelBase, so every subclass logs under this base type, not its own.
        /// </summary>
        protected static readonly ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private bool _isValidated;
        private string _fileName;
        private ProductsImportResult _importResult;
        private ObservableCollection<Product> _products;
        private List<Tax> _taxRates;
        private bool _isImportCompleted;
        private bool _skipDuplicates;
        private bool _mergeDuplicates;

        /// <summary>
        /// Parses string to decimal.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="FormatException"></exception>
        protected decimal ParseDecimal(string value)
        {
            // Null or empty cells count as zero rather than as an error. Other text is parsed with
            // the invariant culture, so "12.50" gives 12.50 on every machine, while text such as
            // "abc" throws FormatException.
            if (string.IsNullOrEmpty(value))
            {
                return decimal.Zero;
            }

            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses boolean value from string.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        /// <exception cref="FormatException"></exception>
        protected bool ParseBoolean(string text)
        {
            // Empty input is false. The match against TrueStrings and FalseStrings uses the
            // upper-cased text, so "yes", "y" and "False" are all recognised.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (TrueStrings.Contains(text.ToUpper()))
            {
                return true;
            }

            if (FalseStrings.Contains(text.ToUpper()))
            {
                return false;
            }

            // Anything else must be an integer. "1" or "5" gives true, "0" gives false, and
            // non-numeric text such as "maybe" throws FormatException from ToInt32.
            return Convert.ToBoolean(Convert.ToInt32(text));
        }

        /// <summary>
        /// One resolver is shared by every GetProductGroupByName call on this instance.
        /// </summary>
        private ProductGroupResolver productGroupResolver = new ProductGroupResolver();
        protected ProductGroup GetProductGroupByName(string productGroupName)
        {
            ProductGroup productGroup = null;

            // An empty name skips the lookup and yields null. Otherwise the name is passed as a
            // path, and the result is whatever the resolver writes to its out parameter.
            if (!string.IsNullOrEmpty(productGroupName))
            {
                this.productGroupResolver.GetByPath(productGroupName, out productGroup);
            }

            return productGroup;
        }

        public virtual string FileName
        {
            get { return this._fileName; }
            set
            {
                this._fileName = value;
                this.OnPropertyChanged("FileName");
            }
        }

        public ObservableCollection<Product> Products
        {
            get
            {
                return _products;
            }
            set
            {
                _products = value;

                this.OnPropertyChanged("Products");
            }
        }

        public ProductsImportResult ImportResult
        {
            get
            {
                return _importResult;
            }
            set
            {
                _importResult = value;

                this.OnPropertyChanged("ImportResult");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if current stock quantities should be set as expected quantities of the created document.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use inventory count]; otherwise, <c>false</c>.
        /// </value>
        public bool UseInventoryCount { get; set; } = true;

        public bool IsValidated
        {
            get { return this._isValidated; }
            set
            {
                this._isValidated = value;
                this.OnPropertyChanged("IsValidated");
            }
        }

        public bool IsImportCompleted
        {
            get { return this._isImportCompleted; }
            set
            {
                this._isImportCompleted = value;
                this.OnPropertyChanged("IsImportCompleted");
            }
        }

        public bool SkipDuplicates
        {
            get { return this._skipDuplicates; }
            set
            {
                this._skipDuplicates = value;

                // Skip and merge are mutually exclusive. Turning skip on clears merge through its
                // backing field, so the MergeDuplicates setter, which would clear skip in turn, is
                // not re-entered; the view is still notified of both changes.
                if (value && MergeDuplicates)
                {
                    _mergeDuplicates = false;

                    OnPropertyChanged("MergeDuplicates");
                }

                this.OnPropertyChanged("SkipDuplicates");
            }
        }

        public bool MergeDuplicates
        {
            get { return _mergeDuplicates; }
            set
            {
                this._mergeDuplicates = value;

                // Mirror of the rule in SkipDuplicates: turning merge on clears skip. Setting
                // either flag to false leaves the other untouched.
                if (value && SkipDuplicates)
                {
                    _skipDuplicates = false;

                    OnPropertyChanged("SkipDuplicates");
                }

                this.OnPropertyChanged("MergeDuplicates");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if purchase document should be created from imported list.
        /// </summary>
        /// <value><c>true</c> if [use purchase]; otherwise, <c>false</c>.</value>
        public bool UsePurchase { get; set; }

        protected List<Tax> TaxRates
        {
            get
            {
                // Loaded from the product facade only on first access and reused afterwards, so
                // taxes changed later in the session are not seen by this instance.
                if (_taxRates == null)
                {
                    _taxRates = new List<Tax>(Singleton<ProductFacade>.Instance.GetTaxes());
                }

                return _taxRates;
            }
        }

        /// <summary>
        /// Maps each imported product to the quantity placed on the document. It must be assigned
        /// before CreateDocument, whose loop reads it without a null check.
        /// </summary>
        protected Dictionary<Product, decimal> ProductQuantities { get; set; }

        /// <summary>
        /// ParseBoolean compares these against upper-cased input, so the entries must stay upper
        /// case.
        /// </summary>
        protected static List<string> TrueStrings { get; set; } = new List<string> { "TRUE", "YES", "Y" };
        protected static List<string> FalseStrings { get; set; } = new List<string> { "FALSE", "NO", "N" };

        protected Document CreateDocument()
        {
            // First throws InvalidOperationException if the chosen category has no document type
            // with stock moving into the warehouse.
            DocumentType documentType = UsePurchase
                ? Singleton<DocumentFacade>.Instance.GetPurchaseDocumentCategory().DocumentTypes.First(x => x.StockDirection == StockDirection.Into)
                : Singleton<DocumentFacade>.Instance.GetInventoryCountDocumentCategory().DocumentTypes.First(x => x.StockDirection == StockDirection.Into);


            // The warehouse comes from the document type. A purchase gets the default customer and
            // is marked paid; an inventory count gets no customer and stays unpaid.
            Document document = new Document
            {
                DocumentType = documentType,
                User = Session.Get<User>(),
                Warehouse = documentType.Warehouse,
                Customer = UsePurchase
                                ? Singleton<CustomerFacade>.Instance.DefaultCustomer
                                : null,
                Date = DateTime.Today,
                DueDate = DateTime.Today,
                StockDate = DateTime.Now,
                InternalNote = $"Product import {DateTime.Now}",
                PaidStatus = UsePurchase ? PaidStatus.Paid : PaidStatus.Unpaid
            };

            Dictionary<object, StockItem> stockItems = null;

            // Load stock quantities
            if (UseInventoryCount)
            {
                // If no stock service is registered, stockItems stays null and no expected
                // quantities are filled in.
                var stockService = BrinevexContainer.Resolve<IStockService>();
                if (stockService != null)
                {
                    // The reset is called before the items are read, so the quantities read come
                    // from the service after its reset.
                    stockService.ResetStockQuantities();

                    // Keyed by product id so each document line can find its current stock.
                    // ToDictionary throws ArgumentException if two stock items share a product id.
                    stockItems = stockService.GetStockItems(new StockFilter()).ToDictionary(x => x.Product.Id);
                }
            }

            foreach (var item in ProductQuantities)
            {
                // Products without an id have no stored record and are left off the document.
                if (item.Key.Id == null)
                {
                    continue;
                }

                // Each line is priced at the product's cost and carries the product's taxes.
                var documentItem = new DocumentItem
                {
                    Product = item.Key,
                    Quantity = item.Value,
                    Price = item.Key.Cost,
                    Taxes = item.Key.Taxes
                };

                StockItem stockItem;
                // The UseInventoryCount check comes first so stockItems is only read in that mode;
                // stockItems may still be null when no stock service is registered.
                if (UseInventoryCount && stockItems != null && stockItems.TryGetValue(documentItem.Product.Id, out stockItem))
                {
                    // Example: a product imported with quantity 8 and 10 units in stock gets
                    // Quantity 8 and ExpectedQuantity 10.
                    documentItem.ExpectedQuantity = stockItem.Quantity;
                }

                document.Items.Add(documentItem);

                // The document total is built up as the sum of the line totals while the items are
                // added.
                document.Total += documentItem.Total;
            }

            // The document is saved with the import source before it is returned, so callers
            // receive an already saved document.
            Singleton<DocumentFacade>.Instance.Save(new DocumentPayload(document, DocumentSource.Import));

            return document;
        }
    }
}
