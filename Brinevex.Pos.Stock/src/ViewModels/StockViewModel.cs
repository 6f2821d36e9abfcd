/*
 * Drives the stock screen: it lists stock items for the chosen product group, narrowed by three
 * quantity flags, and keeps counts of zero, positive and negative quantities plus four money
 * totals over the loaded list. Choosing a group flows through OnSelectedGroupChanged into
 * SelectedProductGroup, whose setter calls LoadStockItems to query the stock service on a
 * background worker. Typing search text instead inserts a single SearchResultViewModel as a
 * pseudo-group, selects it and fills Items synchronously by barcode, code or name. The
 * searchInProgress flag stops that group change from running the search a second time. Commands
 * also reset stock quantities, open a product's history dialog, post a one-line inventory count
 * document from a numeric keyboard, and print or export the stock report with parameters built
 * from the same group and flag state.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Print.Helpers;
using Brinevex.Pos.Stock.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Stock.ViewModels
{
    /// <summary>
    /// ProductGroups, SelectedGroup, IsBusy and the notification and dialog helpers are inherited;
    /// OnSelectedGroupChanged is the hook through which a group selection reaches this class.
    /// </summary>
    public class StockViewModel : ProductGroupsProviderViewModelBase
    {

        #region Private members

        private Core.Models.ProductGroup _selectedProductGroup;
        private bool _negativeQuantities;
        private bool _nonZeroQuantities;
        /// <summary>
        /// Backs the ZeroQuantities property despite the Only suffix; the three flags are passed
        /// unchanged to the stock filter and to the report parameters.
        /// </summary>
        private bool _zeroQuantitiesOnly;
        private int _negativeCount;
        private int _zeroCount;
        private int _positiveCount;
        private decimal _totalBeforeTax;
        private decimal _totalIncludingTax;
        private decimal _totalCostBeforeTax;
        private decimal _totalCostAfterTax;
        private StockItem _selectedItem;
        private System.Collections.ObjectModel.ObservableCollection<StockItem> _items;
        private string _searchText;
        /// <summary>
        /// Re-entrancy guard for the SearchText setter, not the same as IsSearchInProgress, which
        /// only tests for non-empty text. While true, OnSelectedGroupChanged skips its own search,
        /// so selecting the search pseudo-group does not query twice.
        /// </summary>
        private bool searchInProgress;
        /// <summary>
        /// One instance for the life of the view model; it is added to and removed from
        /// ProductGroups and recognised everywhere by reference equality with SelectedGroup.
        /// </summary>
        private SearchResultViewModel SearchViewModel { get; set; } = new SearchResultViewModel();
        private static ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ProductSearchType _productSearchType;

        #endregion

        #region Commands

        public RelayCommand CalculateStock { get; set; }
        public RelayCommand SavePDF { get; set; }
        public RelayCommand SaveExcel { get; set; }
        public RelayCommand StockHistory { get; set; }
        public RelayCommand PrintCountReport { get; set; }
        public RelayCommand QuickInventory { get; set; }
        public RelayCommand ClearSearch { get; set; }

        #endregion

        #region Public members

        public StockViewModel()
        {
            CalculateStock = new RelayCommand(
                x => OnCalculateStock()
            );

            // Both export commands go through Print with export set; this one takes the default
            // PDF type. It is unavailable while the search pseudo-group is selected, since the
            // report parameters carry groups and flags but no search text.
            SavePDF = new RelayCommand(
                x => Print(true),
                x => !IsSearchResultSelected);

            StockHistory = new RelayCommand(
                x => OnStockHistory(),
                x => SelectedItem != null
            );

            PrintCountReport = new RelayCommand(
                x => OnPrintCountReport());

            QuickInventory = new RelayCommand(
                x => OnQuickInventory(),
                x => SelectedItem != null && !SelectedItem.Product.IsService
            );

            // Assigning null goes through the SearchText setter, which removes the search
            // pseudo-group from ProductGroups.
            ClearSearch = new RelayCommand(
               x => { SearchText = null; }
            );

            SaveExcel = new RelayCommand(x => OnExportToExcel());

            // Assigned through the property so the watermark notification fires; no search runs
            // because SearchText is still empty at this point.
            ProductSearchType = ApplicationData.Instance.ProductSearchType;
        }

        protected override void OnSelectedGroupChanged()
        {
            // The SelectedProductGroup setter does the reload, and only when the value changes to
            // something non-null; switching to a group whose ProductGroup is null leaves Items as
            // they were.
            SelectedProductGroup = this.SelectedGroup?.ProductGroup;

            // Reselecting the search pseudo-group while text is present reruns the search, since a
            // group load may have replaced Items in the meantime. It is skipped while the
            // SearchText setter is itself selecting the group, because that setter searches right
            // afterwards.
            if (this.SelectedGroup == this.SearchViewModel && IsSearchInProgress)
            {
                if (!searchInProgress)
                {
                    SearchProducts(SearchText);
                }
            }
        }

        private void OnPrintCountReport()
        {
            IPrintService printService = BrinevexContainer.Resolve<IPrintService>();

            // Only a template file name is sent; unlike the stock report no parameters are set, so
            // this report does not follow the current group or flags.
            var fileName = ReportFileHelper.GetLocalFileName("InventoryCountReport");

            logger.Debug($"Printing inventory count report. Template: {fileName}");

            var printPayload = new PrintPayload
            {
                FileName = fileName
            };

            printService.Print(printPayload);
        }

        #region Stock history

        private void OnStockHistory()
        {
            // Relies on the command's CanExecute for a non-null SelectedItem.
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload
            {
                Content = new StockHistoryView(SelectedItem.Product),
                Title = $"{SelectedItem.Product.Name} - {TranslationService.GetTranslation("Stock.History")}"
            });
        }

        #endregion

        #region Quick inventory

        private void OnQuickInventory()
        {
            var keyboardView = BrinevexContainer.GetInstance<INumericKeyboard>();

            keyboardView.Title = TranslationService.GetTranslation("Stock.QuickInventory.Title");
            keyboardView.Subtitle = TranslationService.GetTranslation("Stock.QuickInventory.Subtitle");
            // The handler is attached only around the dialog call and detached once ShowDialog
            // returns, so later ValueChanged events from this keyboard instance do not post
            // further documents.
            keyboardView.ValueChanged += OnUnventoryQuantityChanged;

            ShowDialog(keyboardView);

            keyboardView.ValueChanged -= OnUnventoryQuantityChanged;
        }

        private void OnUnventoryQuantityChanged(object sender, NumericKeyboardEventArgs e)
        {
            try
            {
                // Uses the first document type of the inventory count category and that type's
                // warehouse; if the category has no types, First throws and the error is shown as
                // a notification with nothing saved.
                var docType = DocumentFacade.Instance.GetInventoryCountDocumentCategory().DocumentTypes.First();

                var newDoc = new Document
                {
                    DocumentType = docType,
                    User = Session.Get<User>(),
                    Warehouse = docType.Warehouse,
                    Customer = CustomerFacade.Instance.DefaultCustomer,
                    Date = DateTime.Today,
                    DueDate = DateTime.Today,
                    StockDate = DateTime.Now,
                    InternalNote = $"Quick inventory {DateTime.Now.ToString()}"
                };

                // Expected quantity is the stock the service reports for this product in the
                // document's warehouse before the count is saved, so the document records counted
                // against expected, e.g. counted 8 against expected 11.
                decimal stockQuantity = GetStockService().GetStockQuantity(SelectedItem.Product.Uid, newDoc.Warehouse.Uid);

                newDoc.Items.Add(new DocumentItem
                {
                    Product = SelectedItem.Product,
                    Quantity = e.Value,
                    ExpectedQuantity = stockQuantity,
                    Price = SelectedItem.Product.Cost,
                    Taxes = SelectedItem.Product.Taxes
                });

                // The success notification reads newDoc.Number after Save returns.
                DocumentFacade.Instance.Save(new DocumentPayload(newDoc, DocumentSource.Management));

                ShowNotification(String.Format(
                    TranslationService.GetTranslation("Stock.QuickInventory.Success"), newDoc.Number), NotificationMessageType.Success);

                // Replacing the element by index makes the ObservableCollection raise a replace
                // change so the grid shows the new quantity; cloning first leaves the original
                // object unmodified. Counts and totals are not recalculated here and keep the
                // values from the last load.
                var updatedItem = this.SelectedItem.Clone() as Core.Models.StockItem;
                updatedItem.Quantity = e.Value;

                var existingItemIndex = Items.IndexOf(SelectedItem);

                Items[existingItemIndex] = updatedItem;
                SelectedItem = updatedItem;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        #endregion

        #region Reset stock

        private void OnCalculateStock()
        {
            // IsBusy is not cleared on success in this method: LoadStockItems sets it again and
            // clears it in its own worker.
            IsBusy = true;

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                // Runs on a thread-pool thread; an exception is stored as the result instead of
                // propagating, so the completion handler tells success from failure by a null
                // result.
                worker.DoWork += (sender, e) =>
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
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Result == null)
                    {
                        this.ShowNotification(TranslationService.GetTranslation("Stock.Reset.Completed"), NotificationMessageType.Success);

                        // Reloads with the current group and flags so Items shows the recalculated
                        // quantities.
                        LoadStockItems();
                    }
                    else if (e.Result is Exception)
                    {
                        IsBusy = false;

                        ShowNotification(((Exception)e.Result).Message, NotificationMessageType.Error);
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        #endregion

        #region Filters

        /// <summary>
        /// Yields the selected group and its children only when it has a Uid. Otherwise the
        /// sequence is empty, which the stock filter and Print treat as "all groups". A null
        /// SelectedProductGroup also yields an empty sequence.
        /// </summary>
        private IEnumerable<ProductGroup> GetSelectedGroups()
        {
            // As an iterator, the method reads SelectedProductGroup anew on every enumeration
            // rather than when called, so a filter holding the sequence sees whichever group is
            // current when it is enumerated.
            if (SelectedProductGroup?.Uid != null)
            {
                yield return SelectedProductGroup;

                foreach (var @group in SelectedProductGroup.GetChildren().Cast<ProductGroup>())
                {
                    yield return group;
                }
            }
        }

        #endregion

        #region Export/Print

        private void OnExportToExcel()
        {
            Print(true, ExportType.Excel);
        }

        #endregion

        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<StockItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public ProductGroup SelectedProductGroup
        {
            get { return _selectedProductGroup; }
            set
            {
                // No PropertyChanged is raised for SelectedProductGroup itself; a null value is
                // stored without reloading, so Items keep the previous group's rows.
                if (_selectedProductGroup != value)
                {
                    _selectedProductGroup = value;

                    if (value != null)
                    {
                        LoadStockItems();
                    }
                }

                // Raised on every assignment, changed or not, because IsSearchResultSelected
                // depends on SelectedGroup rather than on this field.
                OnPropertyChanged("IsSearchResultSelected");
            }
        }

        public StockItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }

        public bool NonZeroQuantities
        {
            get { return _nonZeroQuantities; }
            set
            {
                // Each flag setter reloads immediately, even when the value is unchanged; the
                // three flags are independent and all go into the same filter.
                _nonZeroQuantities = value;
                OnPropertyChanged("NonZeroQuantities");

                LoadStockItems();
            }
        }

        public bool ZeroQuantities
        {
            get { return _zeroQuantitiesOnly; }
            set
            {
                _zeroQuantitiesOnly = value;
                OnPropertyChanged("ZeroQuantities");

                LoadStockItems();
            }
        }

        public bool NegativeQuantities
        {
            get { return _negativeQuantities; }
            set
            {
                _negativeQuantities = value;
                OnPropertyChanged("NegativeQuantities");

                LoadStockItems();
            }
        }

        /// <summary>
        /// The count and total setters are filled only by LoadStockItems; searches and quick
        /// inventory leave them untouched.
        /// </summary>
        public Int32 PositiveCount
        {
            get { return _positiveCount; }
            set
            {
                _positiveCount = value;
                OnPropertyChanged("PositiveCount");
            }
        }

        public Int32 ZeroCount
        {
            get { return _zeroCount; }
            set
            {
                _zeroCount = value;
                OnPropertyChanged("ZeroCount");
            }
        }

        public Int32 NegativeCount
        {
            get { return _negativeCount; }
            set
            {
                _negativeCount = value;
                OnPropertyChanged("NegativeCount");
            }
        }

        public Decimal TotalIncludingTax
        {
            get { return _totalIncludingTax; }
            set
            {
                _totalIncludingTax = value;
                OnPropertyChanged("TotalIncludingTax");
            }
        }

        public Decimal TotalBeforeTax
        {
            get { return _totalBeforeTax; }
            set
            {
                _totalBeforeTax = value;
                OnPropertyChanged("TotalBeforeTax");
            }
        }

        public Decimal TotalCostBeforeTax
        {
            get { return _totalCostBeforeTax; }
            set
            {
                _totalCostBeforeTax = value;
                OnPropertyChanged("TotalCostBeforeTax");
            }
        }

        public Decimal TotalCostAfterTax
        {
            get { return _totalCostAfterTax; }
            set
            {
                _totalCostAfterTax = value;
                OnPropertyChanged("TotalCostAfterTax");
            }
        }

        /// <summary>
        /// Compares by reference to the single SearchViewModel instance.
        /// </summary>
        public bool IsSearchResultSelected => this.SelectedGroup == this.SearchViewModel;

        #endregion

        #region Methods

        public override void OnRefresh()
        {
            // Clears the field directly instead of through the setter, so no search runs and the
            // pseudo-group is not removed from the old ProductGroups collection; only the
            // SearchText change is announced, not IsSearchInProgress.
            if (!string.IsNullOrEmpty(SearchText))
            {
                this._searchText = null;
                this.OnPropertyChanged("SearchText");
            }

            this.ProductGroups = null;
        }

        public void LoadStockItems()
        {
            IsBusy = true;

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                // Rows are gathered into a separate collection on the worker thread and swapped
                // into Items in the completion handler, so the bound collection is not modified
                // from the worker thread.
                System.Collections.ObjectModel.ObservableCollection<StockItem> tempItems =
                    new System.Collections.ObjectModel.ObservableCollection<StockItem>();

                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        var filter = new Core.Models.StockFilter
                        {
                            ProductGroups = GetSelectedGroups(),
                            NegativeQuantities = this.NegativeQuantities,
                            NonZeroQuantities = this.NonZeroQuantities,
                            ZeroQuantities = this.ZeroQuantities
                        };

                        // Quantities are bucketed as zero, positive or negative, e.g. quantities
                        // 5, 0, -2 and 3 give p=2, z=1, n=1, while the four totals add up each
                        // item's own totals.
                        int p = 0, z = 0, n = 0;
                        decimal totalBeforeTax = 0, totalIncludingTax = 0,
                          totalCostBeforeTax = 0, totalCostAfterTax = 0;

                        foreach (StockItem item in GetStockService().GetStockItems(filter))
                        {
                            tempItems.Add(item);

                            if (item.Quantity == 0)
                            {
                                z++;
                            }
                            else if (item.Quantity > 0)
                            {
                                p++;
                            }
                            else
                            {
                                n++;
                            }

                            totalBeforeTax += item.TotalBeforeTax;
                            totalIncludingTax += item.TotalAfterTax;
                            totalCostBeforeTax += item.TotalCostBeforeTax;
                            totalCostAfterTax += item.TotalCost;
                        }

                        // Counts and totals are assigned only after the loop finishes, so a
                        // failure partway keeps their previous values while Items still receives
                        // the partly filled list.
                        this.PositiveCount = p;
                        this.NegativeCount = n;
                        this.ZeroCount = z;

                        this.TotalBeforeTax = totalBeforeTax;
                        this.TotalIncludingTax = totalIncludingTax;

                        this.TotalCostBeforeTax = totalCostBeforeTax;
                        this.TotalCostAfterTax = totalCostAfterTax;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        e.Result = ex;
                    }
                    finally
                    {
                        // IsBusy is cleared on the worker thread, before the completion handler
                        // assigns Items.
                        IsBusy = false;
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    this.Items = tempItems;

                    if (e.Result != null && e.Result is Exception)
                    {
                        ShowNotification(((Exception)e.Result).Message, NotificationMessageType.Error);
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        public void Print(bool export = false, Brinevex.Pos.Core.ExportType exportType = ExportType.PDF)
        {
            try
            {
                IPrintService printService = BrinevexContainer.Resolve<IPrintService>();

                var groups = GetSelectedGroups();
                // An empty group sequence means all groups: ProductGroups is sent as "0" with
                // AllGroups 1; otherwise Uids are joined with commas, e.g. groups 3, 7 and 9 give
                // "3,7,9" with AllGroups 0. Each flag is sent as 1 or 0.
                var allGroups = !groups.Any();

                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "ProductGroups", allGroups ? "0" : string.Join(",", groups.Select(x => x.Uid)) },
                    { "AllGroups", allGroups ? 1 : 0 },
                    { "NegativeQuantities", NegativeQuantities ? 1 : 0 },
                    { "NonZeroQuantities", NonZeroQuantities ? 1 : 0 },
                    { "ZeroQuantities", ZeroQuantities ? 1 : 0 }
                };

                var fileName = ReportFileHelper.GetLocalFileName("Stock");

                logger.Debug($"Printing stock report. Template: {fileName}");

                var printPayload = new PrintPayload
                {
                    FileName = fileName,
                    Parameters = parameters
                };

                if (export)
                {
                    // The default name is the translated word for stock, today's date in
                    // yyyy-MM-dd form and the extension; any export type other than PDF gets the
                    // Excel extension and filter.
                    var sfd = new SaveFileDialog();
                    sfd.DefaultExt = exportType == ExportType.PDF ? "pdf" : "xlsx";
                    sfd.FileName = string.Format("{0}-{1}.{2}", TranslationService.GetTranslation("Stock"), DateTime.Today.ToString("yyyy-MM-dd"), sfd.DefaultExt);
                    sfd.Filter = exportType == ExportType.PDF ? "PDF Files (*.pdf)|*.pdf|All files (*.*)|*.*" : "Excel Files (*.xlsx)|*.xlsx|All files (*.*)|*.*";

                    // ShowDialog returns a nullable bool; cancelling gives false and nothing is
                    // exported. Only exports set ExportDataOnly; printing leaves it unset.
                    if (sfd.ShowDialog() == true)
                    {
                        printPayload.ExportType = exportType;
                        printPayload.ExportDataOnly = true;
                        printPayload.Destination = sfd.FileName;

                        printService.Export(printPayload);
                    }
                }
                else
                {
                    printService.Print(printPayload);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);
            }
        }

        #endregion

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Notifications are raised on every assignment, but the search logic is skipped
                // while a search is already running, so a nested assignment only stores the text.
                _searchText = value;

                OnPropertyChanged("SearchText");
                this.OnPropertyChanged(nameof(IsSearchInProgress));

                if (!searchInProgress)
                {
                    searchInProgress = true;

                    if (!string.IsNullOrEmpty(value))
                    {
                        this.IsBusy = true;

                        // The pseudo-group is added once, then selected; the selection fires
                        // OnSelectedGroupChanged, which sees searchInProgress set and leaves the
                        // search to the call below.
                        if (!ProductGroups.Contains(this.SearchViewModel))
                        {
                            ProductGroups.Add(this.SearchViewModel);
                        }

                        this.SelectedGroup = this.SearchViewModel;

                        try
                        {
                            SearchProducts(value);
                        }
                        finally
                        {
                            // The finally resets the guard and IsBusy even if the stock service
                            // throws; the exception itself still propagates to whoever assigned
                            // SearchText.
                            searchInProgress = false;
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        searchInProgress = false;

                        // Empty or null text takes the pseudo-group out of ProductGroups.
                        this.ProductGroups.Remove(this.SearchViewModel);
                    }
                }
            }
        }

        public void SearchProducts(string value)
        {
            // Runs synchronously on the calling thread, unlike LoadStockItems, and fills the
            // existing collection in place instead of replacing it, so bindings see a reset
            // followed by one add per match.
            if (this.Items == null)
            {
                this.Items = new System.Collections.ObjectModel.ObservableCollection<StockItem>();
            }

            this.Items.Clear();

            foreach (var item in FindMatchesBySelectedType(value))
            {
                this.Items.Add(item);
            }

            searchInProgress = false;
        }

        private IEnumerable<StockItem> FindMatchesBySelectedType(string searchText)
        {
            var filter = new StockFilter();

            // Only the criterion for the current search type is set, so a term is matched as
            // barcode, code or name but never all three; a type not listed leaves the filter with
            // no criteria set.
            switch (this.ProductSearchType)
            {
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
            get { return !String.IsNullOrEmpty(SearchText); }
        }

        public ProductSearchType ProductSearchType
        {
            get
            {
                return _productSearchType;
            }
            set
            {
                // The watermark is derived from the search type, so its notification is raised
                // too; an active search is rerun so results follow the new type.
                _productSearchType = value;
                OnPropertyChanged("ProductSearchType");
                OnPropertyChanged("SearchWatermark");

                if (IsSearchInProgress)
                {
                    SearchProducts(SearchText);
                }
            }
        }

        /// <summary>
        /// The translation key ends in the enum name, e.g. Order.Products.Search.Barcode for the
        /// barcode type.
        /// </summary>
        public string SearchWatermark => TranslationService.GetTranslation($"Order.Products.Search.{ProductSearchType.ToString()}");

        #region Private methods

        private static IStockService GetStockService()
        {
            // Resolved from the container on each call rather than cached; LoadStockItems and the
            // stock reset call it from worker threads.
            return BrinevexContainer.Resolve<IStockService>();
        }

        #endregion

        #endregion

    }
}
