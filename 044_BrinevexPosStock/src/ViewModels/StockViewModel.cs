/*
 * Shows stock for the selected product group and its child groups, with quantity filters, per-sign
 * counts and money totals, plus a product search mode. OnSelectedGroupChanged copies the chosen
 * group into SelectedProductGroup, whose setter reloads. Each filter toggle also reloads.
 * LoadStockItems runs the query on a BackgroundWorker and swaps in a new Items collection when it
 * finishes. Setting SearchText adds and selects the SearchViewModel pseudo-group and refills Items
 * synchronously, while the searchInProgress flag keeps that selection from starting a second
 * search. Commands recalculate stock, print or export reports from the same group and filter
 * values, open stock history, and save a single-product inventory count document.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Stock.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Stock.ViewModels
{
    public class StockViewModel : ProductGroupsProviderViewModelBase
    {
        #region Fields

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set from SelectedGroup in OnSelectedGroupChanged. A null value or a null Id makes
        /// GetSelectedGroups yield nothing, which Print reports as all groups.
        /// </summary>
        private ProductGroup _selectedProductGroup;

        /// <summary>
        /// The three filter flags are passed unchanged into StockFilter and into the report
        /// parameters. The stock service decides how they combine.
        /// </summary>
        private bool _negativeQuantities;
        private bool _nonZeroQuantities;
        private bool _zeroQuantitiesOnly;

        /// <summary>
        /// Recomputed together on every LoadStockItems run and never changed by search or quick
        /// inventory.
        /// </summary>
        private int _negativeCount;
        private int _zeroCount;
        private int _positiveCount;

        /// <summary>
        /// Filled from StockItem.TotalBeforeTax and StockItem.TotalAfterTax sums in LoadStockItems.
        /// </summary>
        private decimal _totalBeforeTax;
        private decimal _totalIncludingTax;

        /// <summary>
        /// The after-tax cost is summed from StockItem.TotalCost, not from a property named after
        /// tax.
        /// </summary>
        private decimal _totalCostBeforeTax;
        private decimal _totalCostAfterTax;

        private StockItem _selectedItem;

        private ObservableCollection<StockItem> _items;

        private string _searchText;

        /// <summary>
        /// Guard held while the SearchText setter works. It stops OnSelectedGroupChanged from
        /// searching again when the setter selects SearchViewModel. SearchProducts and the setter
        /// both clear it.
        /// </summary>
        private bool searchInProgress;

        private ProductSearchType _productSearchType;

        /// <summary>
        /// Null means the permission has not been asked yet. See ShowCostPrices.
        /// </summary>
        private bool? _showCostPrices = null;

        #endregion

        #region Properties

        public ObservableCollection<StockItem> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public ProductGroup SelectedProductGroup
        {
            get
            {
                return _selectedProductGroup;
            }
            set
            {
                if (_selectedProductGroup != value)
                {
                    _selectedProductGroup = value;
                    if (value != null)
                    {
                        // A null group leaves Items as they are, so search results stay on screen
                        // when the selected entry has no ProductGroup.
                        LoadStockItems();
                    }
                }

                // Raised on every set, changed or not, because IsSearchResultSelected depends on
                // SelectedGroup.
                OnPropertyChanged(nameof(IsSearchResultSelected));
            }
        }

        public StockItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public bool NonZeroQuantities
        {
            get
            {
                return _nonZeroQuantities;
            }
            set
            {
                // Each flag setter reloads at once, even when the value is unchanged. Toggling two
                // flags therefore starts two background loads.
                _nonZeroQuantities = value;
                OnPropertyChanged(nameof(NonZeroQuantities));
                LoadStockItems();
            }
        }

        public bool ZeroQuantities
        {
            get
            {
                return _zeroQuantitiesOnly;
            }
            set
            {
                _zeroQuantitiesOnly = value;
                OnPropertyChanged(nameof(ZeroQuantities));
                LoadStockItems();
            }
        }

        public bool NegativeQuantities
        {
            get
            {
                return _negativeQuantities;
            }
            set
            {
                _negativeQuantities = value;
                OnPropertyChanged(nameof(NegativeQuantities));
                LoadStockItems();
            }
        }

        /// <summary>
        /// The count and total setters are called from the worker thread inside LoadStockItems, so
        /// PropertyChanged is raised there.
        /// </summary>
        public int PositiveCount
        {
            get
            {
                return _positiveCount;
            }
            set
            {
                _positiveCount = value;
                OnPropertyChanged(nameof(PositiveCount));
            }
        }

        public int ZeroCount
        {
            get
            {
                return _zeroCount;
            }
            set
            {
                _zeroCount = value;
                OnPropertyChanged(nameof(ZeroCount));
            }
        }

        public int NegativeCount
        {
            get
            {
                return _negativeCount;
            }
            set
            {
                _negativeCount = value;
                OnPropertyChanged(nameof(NegativeCount));
            }
        }

        public decimal TotalIncludingTax
        {
            get
            {
                return _totalIncludingTax;
            }
            set
            {
                _totalIncludingTax = value;
                OnPropertyChanged(nameof(TotalIncludingTax));
            }
        }

        public decimal TotalBeforeTax
        {
            get
            {
                return _totalBeforeTax;
            }
            set
            {
                _totalBeforeTax = value;
                OnPropertyChanged(nameof(TotalBeforeTax));
            }
        }

        public decimal TotalCostBeforeTax
        {
            get
            {
                return _totalCostBeforeTax;
            }
            set
            {
                _totalCostBeforeTax = value;
                OnPropertyChanged(nameof(TotalCostBeforeTax));
            }
        }

        public decimal TotalCostAfterTax
        {
            get
            {
                return _totalCostAfterTax;
            }
            set
            {
                _totalCostAfterTax = value;
                OnPropertyChanged(nameof(TotalCostAfterTax));
            }
        }

        /// <summary>
        /// Compares by reference with the single SearchViewModel instance. A true value disables
        /// PDF and Excel export.
        /// </summary>
        public bool IsSearchResultSelected
        {
            get
            {
                return SelectedGroup == SearchViewModel;
            }
        }

        public RelayCommand CalculateStock { get; set; }

        public RelayCommand SavePDF { get; set; }

        public RelayCommand SaveExcel { get; set; }

        public RelayCommand StockHistory { get; set; }

        public RelayCommand PrintCountReport { get; set; }

        public RelayCommand QuickInventory { get; set; }

        public RelayCommand ClearSearch { get; set; }

        public bool ShowCostPrices
        {
            get
            {
                // The permission is asked once per view model and then cached, so later permission
                // changes are not seen by this instance.
                if (_showCostPrices == null)
                {
                    _showCostPrices = Singleton<UserFacade>.Instance.IsAuthorized("Management.Stock.ShowCostPrices");
                }

                return _showCostPrices.Value;
            }
        }

        public override void OnRefresh()
        {
            // Clears the backing field directly, so the setter's search and group-list handling is
            // skipped and only the binding is told.
            if (!string.IsNullOrEmpty(SearchText))
            {
                _searchText = null;
                OnPropertyChanged("SearchText");
            }

            base.OnRefresh();
        }

        #endregion

        /// <summary>
        /// One pseudo-group per view model. The SearchText setter adds it to ProductGroups or
        /// removes it, and selection checks compare against this exact instance.
        /// </summary>
        private SearchResultViewModel SearchViewModel { get; set; } = new SearchResultViewModel();

        #region Constructors

        public StockViewModel()
        {
            CalculateStock = new RelayCommand(x => OnCalculateStock());

            // Disabled while search results are shown, since the report is built from group and
            // filter parameters, which do not describe search hits.
            SavePDF = new RelayCommand(x => Print(true, ExportType.PDF), x => !IsSearchResultSelected);

            StockHistory = new RelayCommand(x => OnStockHistory(), x => SelectedItem != null);

            PrintCountReport = new RelayCommand(x => OnPrintCountReport());

            // Enabled only for a selected product that is not a service. The authorization key
            // travels with the command, and OnBeforeExecuteQuickInventory checks it and may
            // cancel.
            QuickInventory = new RelayCommand(
                x => OnQuickInventory(),
                x => SelectedItem != null && !SelectedItem.Product.IsService,
                new AuthorizationPayload("Management.Stock.QuickInventory") { IsAuthorizationAllowed = false },
                OnBeforeExecuteQuickInventory);

            // Goes through the SearchText setter, so clearing also removes the search pseudo-group
            // from ProductGroups.
            ClearSearch = new RelayCommand(x => SearchText = null);

            SaveExcel = new RelayCommand(x => OnExportToExcel(), x => !IsSearchResultSelected);

            // Set through the property so the watermark is announced. SearchText is still empty
            // here, so no search runs.
            ProductSearchType = ApplicationData.Instance.ProductSearchType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The items are collected into tempItems on the worker and are only assigned to Items in
        /// RunWorkerCompleted, so the bound collection is never filled from the worker thread.
        /// Counting treats 0 as zero, above 0 as positive and the rest as negative. For quantities
        /// 5, 0 and -2, PositiveCount, ZeroCount and NegativeCount each become 1.
        /// </summary>
        public void LoadStockItems()
        {
            var tempItems = new ObservableCollection<StockItem>();

            // Cleared in the DoWork finally block, which runs before Items is replaced in the
            // completed handler.
            IsBusy = true;

            using (var bw = new BackgroundWorker())
            {
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        // GetSelectedGroups is an iterator, so the group list is produced only
                        // when the service enumerates it, reading SelectedProductGroup at that
                        // moment.
                        var filter = new StockFilter
                        {
                            ProductGroups = GetSelectedGroups(),
                            NegativeQuantities = NegativeQuantities,
                            NonZeroQuantities = NonZeroQuantities,
                            ZeroQuantities = ZeroQuantities
                        };

                        int positives = 0;
                        int zeroQty = 0;
                        int negatives = 0;

                        decimal totalVat = 0;
                        decimal totalAmount = 0;
                        decimal totalCostBeforeTax = 0;
                        decimal totalCostAfterTax = 0;

                        // Materialized once so the loop and the totals work on a single snapshot.
                        var stockItems = GetStockService().GetStockItems(filter).ToList();

                        foreach (var item in stockItems)
                        {
                            tempItems.Add(item);

                            if (item.Quantity == 0)
                            {
                                zeroQty++;
                            }
                            else if (item.Quantity > 0)
                            {
                                positives++;
                            }
                            else
                            {
                                negatives++;
                            }

                            // The local totalVat holds the after-tax sum that becomes
                            // TotalIncludingTax, and totalAmount holds the before-tax sum.
                            totalAmount += item.TotalBeforeTax;
                            totalVat += item.TotalAfterTax;

                            totalCostBeforeTax += item.TotalCostBeforeTax;
                            totalCostAfterTax += item.TotalCost;
                        }

                        PositiveCount = positives;
                        NegativeCount = negatives;
                        ZeroCount = zeroQty;

                        TotalBeforeTax = totalAmount;
                        TotalIncludingTax = totalVat;

                        TotalCostBeforeTax = totalCostBeforeTax;
                        TotalCostAfterTax = totalCostAfterTax;

                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        // The exception is caught here, so e.Error stays null and the completed
                        // handler finds the failure only through e.Result.
                        e.Result = ex;
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                };

                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // Runs even after a failure, in which case Items receives whatever was added
                    // to tempItems before the exception, possibly nothing.
                    Items = tempItems;

                    if (e.Result != null && e.Result is Exception ex)
                    {
                        ShowNotification(ex.Message, NotificationMessageType.Error);
                    }
                };

                bw.RunWorkerAsync();
            }
        }

        protected override void OnSelectedGroupChanged()
        {
            // A null SelectedGroup or a group without ProductGroup passes null on, which the
            // setter ignores for loading.
            SelectedProductGroup = SelectedGroup?.ProductGroup;

            // Re-runs the search when the user returns to the search pseudo-group with text still
            // entered. While the SearchText setter itself makes this selection, searchInProgress
            // is true and this call is skipped.
            if (SelectedGroup == SearchViewModel && IsSearchInProgress && !searchInProgress)
            {
                SearchProducts(SearchText);
            }
        }

        private void OnPrintCountReport()
        {
            // The count report payload carries only the template name, so the current group and
            // quantity filters do not reach it.
            var printService = BrinevexContainer.Resolve<IPrintService>();

            var customTemplateName = ReportFileHelper.GetLocalFileName("InventoryCountReport", TranslationService.IsRightToLeft);

            logger.Debug("Printing inventory count report. Template: " + customTemplateName);

            var payload = new PrintPayload
            {
                FileName = customTemplateName
            };

            printService.Print(payload);
        }

        private void OnStockHistory()
        {
            // SelectedItem is not null here because the command can only execute with an item
            // selected.
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload()
            {
                Content = new StockHistoryView(SelectedItem.Product),
                Title = SelectedItem.Product.Name + " - " + TranslationService.GetTranslation("Stock.History")
            });
        }

        private void OnQuickInventory()
        {
            var view = BrinevexContainer.GetInstance<INumericKeyboard>();
            view.Title = TranslationService.GetTranslation("Stock.QuickInventory.Title");
            view.Subtitle = TranslationService.GetTranslation("Stock.QuickInventory.Subtitle");

            // The handler is attached only for the dialog's lifetime and removed after ShowDialog
            // returns. Every ValueChanged raised while the dialog is open saves its own document.
            view.ValueChanged += OnInventoryQuantityChanged;

            ShowDialog(view);

            view.ValueChanged -= OnInventoryQuantityChanged;
        }

        /// <summary>
        /// Writes an inventory count for the selected product. The first document type of the
        /// inventory count category supplies both the document type and the warehouse. The value
        /// returned by ResetStockQuantities for that product and warehouse is taken as the current
        /// quantity. An entered value equal to it only warns. Otherwise a one-line document records
        /// the entered Quantity against that ExpectedQuantity, priced at product cost. For example,
        /// current 7 and entered 10 give Quantity 10 and ExpectedQuantity 7.
        /// </summary>
        private void OnInventoryQuantityChanged(object sender, NumericKeyboardEventArgs e)
        {
            try
            {
                // First throws when the category has no document types, and the outer catch logs
                // the error and shows its message.
                var warehouse = Singleton<DocumentFacade>.Instance.GetInventoryCountDocumentCategory().DocumentTypes.First();

                var currentQuantity = GetStockService().ResetStockQuantities(SelectedItem.Product.Id, warehouse.Warehouse.Id);

                if (currentQuantity == e.Value)
                {
                    logger.Warning($"Attempting to set the actual quantity of {e.Value} using quick inventory for product [{SelectedItem.Product.Name}]. No changes to product's quantity are made.");
                    ShowNotification(TranslationService.GetTranslation("Stock.QuickInventory.NoChange"), NotificationMessageType.Warning);
                    return;
                }

                // Date and DueDate carry today's date only, while StockDate and the note include
                // the current time.
                var document = new Document()
                {
                    DocumentType = warehouse,
                    User = Session.Get<User>(),
                    Warehouse = warehouse.Warehouse,
                    Date = DateTime.Today,
                    DueDate = DateTime.Today,
                    StockDate = DateTime.Now,
                    InternalNote = "Quick inventory " + DateTime.Now.ToString()
                };

                document.Items.Add(new DocumentItem
                {
                    Product = SelectedItem.Product,
                    Quantity = e.Value,
                    ExpectedQuantity = currentQuantity,
                    Price = SelectedItem.Product.Cost,
                    Taxes = SelectedItem.Product.Taxes
                });

                var result = Singleton<DocumentFacade>.Instance.Save(new DocumentPayload(document, DocumentSource.Management));

                if (!result.HasErrors)
                {
                    ShowNotification(
                        string.Format(TranslationService.GetTranslation("Stock.QuickInventory.Success"), document.Number),
                        NotificationMessageType.Confirmation);

                    // The saved product's row is replaced by a clone with the new quantity, so the
                    // list updates without a reload. Counts and totals keep their earlier values.
                    var updatedItem = (SelectedItem.Clone() as StockItem);
                    updatedItem.Quantity = e.Value;

                    // If SelectedItem is no longer in Items, IndexOf returns -1, the indexer
                    // throws, and the catch below reports it.
                    var index = Items.IndexOf(SelectedItem);

                    Items[index] = updatedItem;

                    // Reselects the new instance, since the old SelectedItem was just removed from
                    // Items.
                    SelectedItem = updatedItem;
                }
                else
                {
                    ShowNotification(result.Error.Message, NotificationMessageType.Error);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }

        }

        /// <summary>
        /// Resolved from the container on every call, not cached.
        /// </summary>
        private static IStockService GetStockService()
        {
            return BrinevexContainer.Resolve<IStockService>();
        }

        private IEnumerable<ProductGroup> GetSelectedGroups()
        {
            // A selected group with a null Id yields nothing, the same as no selection. Otherwise
            // the group comes first, followed by whatever GetChildren returns.
            if (SelectedProductGroup?.Id != null)
            {
                yield return SelectedProductGroup;

                foreach (var group in SelectedProductGroup.GetChildren().Cast<ProductGroup>())
                {
                    yield return group;
                }
            }
        }

        /// <summary>
        /// Runs the parameterless ResetStockQuantities on a worker thread. On success
        /// LoadStockItems takes over and its worker clears IsBusy. On failure IsBusy is cleared
        /// here, because no reload follows.
        /// </summary>
        private void OnCalculateStock()
        {
            IsBusy = true;

            using (var bw = new BackgroundWorker())
            {
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        GetStockService().ResetStockQuantities();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        e.Result = ex;
                    }
                };

                bw.RunWorkerCompleted += (sender, e) =>
                {
                    // DoWork sets e.Result only in its catch block, so null means success.
                    if (e.Result == null)
                    {
                        ShowNotification(TranslationService.GetTranslation("Stock.Reset.Completed"), NotificationMessageType.Confirmation);
                        LoadStockItems();
                    }
                    else
                    {
                        if (e.Result is Exception ex)
                        {
                            IsBusy = false;
                            ShowNotification(ex.Message, NotificationMessageType.Error);
                        }
                    }
                };
                bw.RunWorkerAsync();
            }
        }

        private void OnExportToExcel()
        {
            // Goes through the export path of Print with the same parameters as the PDF export.
            Print(true, ExportType.MicrosoftExcel97_2003);
        }

        /// <summary>
        /// Handles quick inventory command that verifies user authorization for this action.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args.</param>
        private void OnBeforeExecuteQuickInventory(object sender, ValidationRelayCommandEventArgs e)
        {
            // An authorized user passes through untouched. Otherwise a notification is shown and
            // e.Cancel is set.
            if (!Singleton<UserFacade>.Instance.IsAuthorized(e.SecurityKey))
            {
                ShowNotification(TranslationService.GetTranslation("Stock.QuickInventory.Unauthorized"), NotificationMessageType.Error);
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Builds the stock report parameters from the current group and filters, then prints
        /// directly or, when export is true, asks for a target file first. ProductGroups is a
        /// comma-joined list of ids: a group 3 with children 5 and 8 gives "3,5,8" with AllGroups
        /// 0, and no group gives "0" with AllGroups 1. The filter flags are passed as 1 or 0, while
        /// ShowCostPrices is passed as a bool. Any failure is logged and shown as a notification.
        /// </summary>
        public void Print(bool export = false, ExportType exportType = ExportType.PDF)
        {
            try
            {
                var printService = BrinevexContainer.Resolve<IPrintService>();

                var parameters = new Dictionary<string, object>();

                // The iterator runs again for each use below, once for Any and once for the join.
                var productGroups = GetSelectedGroups();

                bool allGroups = !productGroups.Any();

                parameters.Add("ProductGroups", allGroups ? "0" : string.Join(",", productGroups.Select(x => x.Id)));
                parameters.Add("AllGroups", allGroups ? 1 : 0);
                parameters.Add("NegativeQuantities", NegativeQuantities ? 1 : 0);
                parameters.Add("NonZeroQuantities", NonZeroQuantities ? 1 : 0);
                parameters.Add("ZeroQuantities", ZeroQuantities ? 1 : 0);
                parameters.Add("ShowCostPrices", ShowCostPrices);

                var customTemplateName = ReportFileHelper.GetLocalFileName("Stock", TranslationService.IsRightToLeft);

                logger.Debug("Printing stock report. Template: " + customTemplateName);

                var payload = new PrintPayload
                {
                    FileName = customTemplateName,
                    Parameters = parameters
                };

                if (export)
                {
                    var sfd = new SaveFileDialog();

                    sfd.DefaultExt = exportType == ExportType.PDF ? "pdf" : "xlsx";
                    // The suggested name is the translated "Stock" text, today's date as
                    // yyyy-MM-dd and the chosen extension.
                    sfd.FileName = TranslationService.GetTranslation("Stock") + "-" + DateTime.Today.ToString("yyyy-MM-dd") + "." + sfd.DefaultExt;
                    sfd.Filter = exportType == ExportType.PDF ? "PDF Files (*.pdf)|*.pdf|All files (*.*)|*.*" : "Excel Files (*.xlsx)|*.xlsx|All files (*.*)|*.*";

                    // A null dialog result is treated like Cancel, and nothing is exported.
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        payload.ExportType = exportType;

                        // Export output is limited to data only, while direct printing leaves this
                        // flag at its default.
                        payload.ExportDataOnly = true;

                        payload.Destination = sfd.FileName;

                        printService.Export(payload);
                    }
                }
                else
                {
                    printService.Print(payload);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// Always stores the text and notifies. The search or cleanup runs only when no search is
        /// already under way. A non-empty value adds SearchViewModel to ProductGroups once, selects
        /// it and searches synchronously on the calling thread. An empty or null value removes the
        /// pseudo-group. Values set while searchInProgress is true are stored but not searched.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(IsSearchInProgress));
                if (!searchInProgress)
                {
                    searchInProgress = true;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Set and cleared on the calling thread around a synchronous search,
                        // unlike LoadStockItems, which clears it on the worker.
                        IsBusy = true;

                        if (!ProductGroups.Contains(SearchViewModel))
                        {
                            ProductGroups.Add(SearchViewModel);
                        }

                        // If this selection reaches OnSelectedGroupChanged, the flag set above
                        // stops it from searching a second time.
                        SelectedGroup = SearchViewModel;

                        try
                        {
                            SearchProducts(value);
                        }
                        finally
                        {
                            searchInProgress = false;
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        searchInProgress = false;

                        ProductGroups.Remove(SearchViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Clears and refills the existing Items collection instead of replacing it, and runs on
        /// the caller's thread. Counts and totals are not updated from the results.
        /// </summary>
        public void SearchProducts(string value)
        {
            if (Items == null)
            {
                Items = new ObservableCollection<StockItem>();
            }

            Items.Clear();

            foreach (var item in FindMatchesBySelectedType(value))
            {
                Items.Add(item);
            }

            // Cleared here too, so callers outside the SearchText setter, such as
            // OnSelectedGroupChanged and the ProductSearchType setter, leave the guard released.
            searchInProgress = false;
        }

        private IEnumerable<StockItem> FindMatchesBySelectedType(string searchText)
        {
            var filter = new StockFilter();

            // Only the field that matches the search type is set. A value not listed here leaves
            // the filter empty.
            switch (ProductSearchType)
            {
                case ProductSearchType.Any:
                    filter.Wildcard = searchText;
                    break;
                case ProductSearchType.Barcode:
                    filter.Barcode = searchText;
                    break;
                case ProductSearchType.Code:
                    filter.Code = searchText;
                    break;
                case ProductSearchType.Name:
                    filter.Name = searchText;
                    break;
            }

            return GetStockService().GetStockItems(filter);
        }

        public bool IsSearchInProgress
        {
            get
            {
                // True whenever SearchText is non-empty, independent of the searchInProgress
                // field.
                return !string.IsNullOrEmpty(SearchText);
            }
        }

        public ProductSearchType ProductSearchType
        {
            get
            {
                return _productSearchType;
            }
            set
            {
                _productSearchType = value;

                OnPropertyChanged(nameof(ProductSearchType));
                OnPropertyChanged(nameof(SearchWatermark));

                // Changing the search type re-runs the current search with the same text.
                if (IsSearchInProgress)
                {
                    SearchProducts(SearchText);
                }
            }
        }

        public string SearchWatermark
        {
            get
            {
                // The key follows the enum name; for ProductSearchType.Barcode it is
                // "Order.Products.Search.Barcode".
                return TranslationService.GetTranslation("Order.Products.Search." + ProductSearchType.ToString());
            }
        }

        #endregion
    }
}
