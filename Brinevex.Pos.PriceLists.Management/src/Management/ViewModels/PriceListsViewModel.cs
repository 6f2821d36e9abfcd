/*
 * Manages price lists for a point-of-sale screen and shows the items of the selected list,
 * filtered by product group or by a text search. The screen view model builds its list collection
 * lazily, with a default entry for product prices first and the stored lists after it. Selecting a
 * list, changing the group, editing the search text or changing the search type all lead to
 * LoadPriceListItems, which refills the shared Items collection. Add, Update, Delete and the
 * refresh methods replace entries in PriceLists and then reselect; Update and Delete also publish
 * PriceListChangedEvent. Copying a markup runs a BackgroundWorker that sets Markup on a snapshot
 * of the visible items through the dispatcher, reports progress through busy events, and stops
 * when a shared cancel flag is set. PriceListViewModel loads its items on first access, and
 * DefaultPriceListViewModel changes where those items come from.
 */
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.ViewModels;
using Brinevex.Common.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Brinevex.Pos.Common;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.PriceLists.Events;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Common.Text;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Core.Models;
using System.Windows;
using Brinevex.Pos.Core;
using Brinevex.Pos.Common.Events;

namespace Brinevex.Pos.PriceLists.Management.ViewModels
{
    /// <summary>
    /// Screen view model for the price list grid. The group members it uses (ProductGroups,
    /// SelectedGroup, OnSelectedGroupChanged) come from ProductGroupsProviderViewModelBase.
    /// </summary>
    internal class PriceListsViewModel : ProductGroupsProviderViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PriceListsViewModel>();

        #region Private & Protected Members

        /// <summary>
        /// Resolved from the container on each access instead of being stored in a field.
        /// </summary>
        private IPriceListService Service => BrinevexContainer.Resolve<IPriceListService>();

        private ObservableCollection<PriceListViewModel> _priceLists;
        private PriceListViewModel selectedItem;
        private PriceListItemViewModel _currentPriceListItem;
        private string _searchText;
        private int _progressValue;
        private int _progressMaximum;

        /// <summary>
        /// Holds the ids of the selected group and all its nested subgroups. OnSelectedGroupChanged
        /// rebuilds it, and FindMatchesBySelectedType checks each product's group id against it.
        /// </summary>
        private List<object> groupIds = new List<object>();
        /// <summary>
        /// Set by the CancelMarkupCopy command and read by the worker loop before each item. It is
        /// reset when a copy is confirmed and again when the copy completes.
        /// </summary>
        private bool shouldCancelMarkupCopy;
        /// <summary>
        /// Makes CopyMarkupFrom return at once while a copy is running; RunWorkerCompleted clears
        /// it.
        /// </summary>
        private bool _isMarkupCopyInProgress;

        /// <summary>
        /// True while SearchViewModel is in ProductGroups, so the search group is added once per
        /// search and removed when the text is cleared.
        /// </summary>
        private bool searchInProgress;

        /// <summary>
        /// Pseudo-group shown in ProductGroups during a search. While it is selected, items are
        /// filtered by text instead of by group membership.
        /// </summary>
        private SearchResultViewModel SearchViewModel { get; set; } = new SearchResultViewModel();

        #endregion Private & Protected Members

        #region Properties & Commands

        /// <summary>
        /// The single collection bound to the grid. LoadPriceListItems clears and refills it in
        /// place and never replaces it.
        /// </summary>
        public ObservableCollection<PriceListItemViewModel> Items { get; } = new ObservableCollection<PriceListItemViewModel>();

        public RelayCommand ClearSearch { get; set; }

        public RelayCommand CancelMarkupCopy { get; set; }


        #endregion Properties & Commands

        /// <summary>
        /// The commands are created only outside design mode, so in the designer ClearSearch and
        /// CancelMarkupCopy stay null.
        /// </summary>
        public PriceListsViewModel()
        {
            if (!IsInDesignMode)
            {
                // Clears through the SearchText setter, which also takes the search group out of
                // ProductGroups.
                ClearSearch = new RelayCommand(x => SearchText = string.Empty);

                CancelMarkupCopy = new RelayCommand(x => shouldCancelMarkupCopy = true);

                // At construction SelectedItem is still null, so the ProductSearchType setter does
                // not reload any items here.
                ProductSearchType = ApplicationData.Instance.ProductSearchType;
            }
        }

        public PriceListViewModel SelectedItem
        {
            get { return selectedItem; }
            // A real change clears the current item and reloads Items for the new list. Setting
            // null leaves Items holding the previous list's rows.
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;

                    CurrentPriceListItem = null;

                    if (value != null)
                    {
                        LoadPriceListItems();
                    }

                    // Locks the grid only for a stored list (non-null Id) while content is not
                    // enabled. The default entry has a null Id, so it never locks, whatever
                    // IsContentEnabled is.
                    IsGridLocked = selectedItem?.PriceList.Id != null && !IsContentEnabled;

                    // IsGridLocked is an auto-property with no notification of its own, so the
                    // change is raised here.
                    OnPropertyChanged(nameof(IsGridLocked));
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// Needs a selected list, because both branches read SelectedItem.Items. With no real group
        /// and no search group selected, it shows every item; otherwise it shows the filtered
        /// matches.
        /// </summary>
        private void LoadPriceListItems()
        {
            Items.Clear();

            // Example: SelectedGroup is null, or is a group whose ProductGroup is null, so all
            // items are copied. The second test sends the search group to the filtering branch
            // even though it has no group id.
            if (SelectedGroup?.ProductGroup?.Id == null && SelectedGroup != SearchViewModel)
            {
                foreach (var item in SelectedItem.Items)
                {
                    Items.Add(item);
                }
            }
            else
            {
                // The matches are produced lazily, and enumeration ends early if SearchText
                // changes while it runs.
                foreach (var match in FindMatchesBySelectedType(SearchText))
                {
                    Items.Add(match);
                }
            }
        }

        #region Query

        /// <summary>
        /// The first read builds the collection with the default entry at index 0 and the stored
        /// lists after it, then selects the default entry. Refresh sets the field to null so the
        /// next read rebuilds it.
        /// </summary>
        public ObservableCollection<PriceListViewModel> PriceLists
        {
            get
            {
                if (_priceLists == null)
                {
                    _priceLists = new ObservableCollection<PriceListViewModel>();

                    // The default entry wraps a new PriceList whose Id is null. The rest of the
                    // class tells it apart from stored lists by that null Id.
                    var model = new DefaultPriceListViewModel(new PriceList { Name = TranslationService.GetTranslation("PriceLists.PriceList.Products") });
                    _priceLists.Add(model);

                    var source = Service.GetPriceLists().ToList();

                    foreach (var priceList in source)
                    {
                        _priceLists.Add(new PriceListViewModel(priceList));
                    }

                    // Because this assigns SelectedItem, the first read of PriceLists also loads
                    // the default entry's items into Items.
                    SelectedItem = model;
                }

                return _priceLists;
            }
        }
        #endregion Query

        /// <summary>
        /// Gets or sets the current price list item.
        /// </summary>
        /// <value>
        /// The current price list item.
        /// </value>
        public PriceListItemViewModel CurrentPriceListItem
        {
            get { return _currentPriceListItem; }
            set
            {
                _currentPriceListItem = value;
                OnPropertyChanged(nameof(CurrentPriceListItem));
            }
        }

        public string SearchText
        {
            get => _searchText;
            // Example: typing "a" adds and selects the search group, then loads matches; typing
            // "ab" loads matches for "ab" again; clearing to "" or null removes the group and ends
            // the search.
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));

                // These computed properties depend on SearchText, so their notifications are
                // raised on every change.
                OnPropertyChanged(nameof(IsSearchInProgress));
                OnPropertyChanged(nameof(IsSearchResultEmpty));

                if (!string.IsNullOrEmpty(value))
                {
                    // NOTE: add search group only on first search char entry
                    if (!searchInProgress)
                    {
                        ProductGroups.Add(SearchViewModel);
                    }

                    // NOTE: deselecting current group because viewing of products from all groups is needed
                    SelectedGroup = SearchViewModel;

                    searchInProgress = true;

                    // Runs on every non-empty change, so the matches always use the latest text.
                    LoadPriceListItems();
                }
                else
                {
                    searchInProgress = false;

                    ProductGroups.Remove(SearchViewModel);
                }
            }
        }

        /// <summary>
        /// True only for a real group with no items. An empty search result is reported by
        /// IsSearchResultEmpty instead.
        /// </summary>
        public bool IsGroupEmpty => SelectedGroup != null && SelectedGroup != SearchViewModel && !SelectedGroup.HasItems;

        public bool IsSearchResultEmpty => SelectedGroup != null && SelectedGroup == SearchViewModel && !SelectedGroup.HasItems;

        public bool IsSearchInProgress => !string.IsNullOrEmpty(SearchText);

        private ProductSearchType _productSearchType;
        public ProductSearchType ProductSearchType
        {
            get
            {
                return _productSearchType;
            }
            // Changing the search mode updates the watermark text. It reruns the search only while
            // text is entered and a list is selected.
            set
            {
                _productSearchType = value;
                OnPropertyChanged(nameof(ProductSearchType));
                OnPropertyChanged(nameof(SearchWatermark));

                if (IsSearchInProgress && SelectedItem != null)
                {
                    LoadPriceListItems();
                }
            }
        }

        /// <summary>
        /// The translation key is built from the enum member name appended to
        /// "Order.Products.Search.".
        /// </summary>
        public string SearchWatermark => TranslationService.GetTranslation("Order.Products.Search." + ProductSearchType.ToString());


        /// <summary>
        /// Drops the cached collection so the next PriceLists read rebuilds it from the service and
        /// reselects the default entry. The base OnRefresh runs before the change notification.
        /// </summary>
        public void Refresh()
        {
            _priceLists = null;

            OnRefresh();

            OnPropertyChanged(nameof(PriceLists));
        }

        /// <summary>
        /// Reloads the selected list and swaps the new view model into the same slot. The default
        /// entry is rebuilt from product prices with its name kept; a stored list is fetched again
        /// by its Id.
        /// </summary>
        public void RefreshSelectedItem()
        {
            if (SelectedItem != null)
            {
                var index = PriceLists.IndexOf(SelectedItem);

                PriceList priceList;

                if (SelectedItem.PriceList.Id == null)
                {
                    priceList = new PriceList { Name = SelectedItem.Name };

                    // fallback prices
                    priceList.Items = Service.GetProductsPrices().ToList();
                }
                else
                {
                    priceList = Service.GetPriceList(SelectedItem.PriceList.Id);
                }

                // The wrapper type is chosen from the fetched Id, so the default entry stays a
                // DefaultPriceListViewModel and keeps its product-price item source.
                var newItem = priceList.Id == null ? new DefaultPriceListViewModel(priceList) : new PriceListViewModel(priceList);

                PriceLists[index] = newItem;

                // Selecting the new instance reloads Items from it, since the old view model's
                // cached items are discarded.
                SelectedItem = newItem;
            }
        }

        /// <summary>
        /// Reads the saved list back from the service by Id instead of wrapping the argument, then
        /// appends it and selects it.
        /// </summary>
        internal void Add(PriceList priceList)
        {
            var model = new PriceListViewModel(Service.GetPriceList(priceList.Id));

            PriceLists.Add(model);

            ShowNotification(TranslationService.GetTranslation("PriceLists.Created"), NotificationMessageType.Info);

            SelectedItem = model;
        }

        internal void Delete()
        {
            // Runs only if the Yes/No confirmation returns true.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("PriceLists.Delete.Confirmation"), SelectedItem.Name), TranslationService.GetTranslation("PriceLists.Delete"),
                                                  MessageBoxButton.YesNo, DialogType.Question) == true)
            {
                try
                {
                    Service.Delete(SelectedItem.PriceList.Id);

                    // notify about deletion
                    EventAggregator.Instance.GetEvent<PriceListChangedEvent>().Publish(new PriceListChangedPayload(SelectedItem.PriceList, EditMode.Delete));

                    // The event payload was created before this removal and still refers to the
                    // deleted list.
                    PriceLists.Remove(SelectedItem);
                    // Selects the first entry, which is the default list in the order PriceLists
                    // builds.
                    SelectedItem = PriceLists.First();

                    ShowNotification(TranslationService.GetTranslation("PriceLists.Deleted"), NotificationMessageType.Info);
                }
                catch (Exception e)
                {
                    // Service or handler errors are logged and shown, not rethrown.
                    logger.Error(e);
                    ShowNotification(e.Message, NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// The list must already be in PriceLists, because First throws if no entry matches. The
        /// default entry's null Id evaluates to false through ??, so it never matches.
        /// </summary>
        internal void Update(PriceList priceList)
        {
            var model = new PriceListViewModel(priceList);

            var index = PriceLists.IndexOf(PriceLists.First(x => x.PriceList.Id?.Equals(priceList.Id) ?? false));

            PriceLists[index] = model;

            // notify about update
            EventAggregator.Instance.GetEvent<PriceListChangedEvent>().Publish(new PriceListChangedPayload(priceList, EditMode.Update));

            ShowNotification(TranslationService.GetTranslation("PriceLists.Updated"), NotificationMessageType.Info);

            SelectedItem = model;
        }

        /// <summary>
        /// Copies changed prices into lists whose items are already loaded, matched by product Id.
        /// An item with a null PriceListId targets the default entry.
        /// </summary>
        internal void RefreshPricesFor(IEnumerable<PriceListItemExtended> items)
        {
            foreach (var item in items)
            {
                var priceList = item.PriceListId == null ? PriceLists.First(x => x is DefaultPriceListViewModel) : PriceLists.FirstOrDefault(x => x.PriceList.Id != null && item.PriceListId.Equals(x.PriceList.Id));

                // Skips lists that were not found and lists whose items have not been loaded, so
                // this never triggers a load.
                if (priceList?.AreItemsLoaded == true)
                {
                    var existingItem = priceList.Items.FirstOrDefault(x => x.Item.Product.Id.Equals(item.Product.Id));

                    if (existingItem != null)
                    {
                        // A fallback row takes the incoming Id. A non-fallback row clears its Id
                        // when the incoming item has none, and otherwise keeps its own Id.
                        if (existingItem.IsFallback)
                        {
                            existingItem.Item.Id = item.Id;
                        }
                        else if (item.Id == null)
                        {
                            existingItem.Item.Id = null;
                        }

                        existingItem.UpdatePricesFrom(item, true);
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// Reads SelectedGroup without a null check. A selection whose ProductGroup is null leaves
        /// groupIds empty.
        /// </summary>
        protected override void OnSelectedGroupChanged()
        {
            groupIds.Clear();

            FlattenProductGroups(SelectedGroup.ProductGroup);

            LoadPriceListItems();
        }

        /// <summary>
        /// Depth-first walk that adds the group's Id and then recurses into children marked
        /// IsGroup. Example: A containing B, which contains C, gives [A, B, C]. A child that is not
        /// a ProductGroup becomes null through the cast and adds nothing.
        /// </summary>
        private void FlattenProductGroups(ProductGroup value)
        {
            if (value != null)
            {
                groupIds.Add(value.Id);

                foreach (var child in value.Items.Where(x => x.IsGroup))
                {
                    FlattenProductGroups(child as ProductGroup);
                }
            }
        }

        #endregion Events

        #region Mark-ups

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                    OnPropertyChanged(nameof(ProgressValue));
            }
        }


        public int ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                _progressMaximum = value;
                    OnPropertyChanged(nameof(ProgressMaximum));
            }
        }


        /// <summary>
        /// Opens the progress dialog at 0 of max. CancelMarkupCopy is wired as the dialog's cancel
        /// command, so cancelling sets the flag the worker checks.
        /// </summary>
        private void DisplayProgressDialog(string message, int max)
        {
            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload()
            {
                IsBusy = true,
                Message = message,
                ReportsProgress = true,
                ProgressMaximum = max,
                ProgressValue = 0,
                CancelCommand = CancelMarkupCopy
            });
        }

        /// <summary>
        /// Sends only the new value and maximum through BusyProgressEvent to update the dialog that
        /// DisplayProgressDialog opened.
        /// </summary>
        private void ReportProgress(int value, int max)
        {
            EventAggregator.Instance.GetEvent<BusyProgressEvent>().Publish(new BusyProgressPayload
            {
                ProgressMaximum = max,
                ProgressValue = value
            });
        }

        /// <summary>
        /// After confirmation, copies the item's Markup to every row in Items at that moment. Each
        /// row is set in turn from a background worker, and the method returns without waiting.
        /// </summary>
        internal void CopyMarkupFrom(PriceListItemViewModel item)
        {
            if (_isMarkupCopyInProgress)
            {
                return;
            }

            logger.Info($"Copying markup from [{item}] to all products in current selection.");

            // The markup is formatted with at most four decimals, so 12.5 shows as "12.5" and
            // 0.333333 as "0.3333".
            var message = string.Format(TranslationService.GetTranslation("PriceLists.CopyMarkup.Confirmation"), CurrentPriceListItem.ToString(), CurrentPriceListItem.Markup.ToString(@"0.####"));

            if (ShowDialog(message, TranslationService.GetTranslation("PriceLists.CopyMarkup"), MessageBoxButton.YesNo, DialogType.Question) == true)
            {
                shouldCancelMarkupCopy = false;

                _isMarkupCopyInProgress = true;

                var totalItems = Items.Count;

                var itemsToUpdate = Items.ToList();

                // NOTE: check if there is any point in displaying progress
                var isReportingProgress = totalItems > 2;

                // Example: with 3 or more items a progress dialog opens. With 1 or 2 items no
                // dialog opens and no progress is reported.
                if (isReportingProgress)
                {
                    DisplayProgressDialog(TranslationService.GetTranslation("PriceLists.CopyMarkup.InProgress"), Items.Count);
                }

                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.WorkerReportsProgress = isReportingProgress;
                    worker.WorkerSupportsCancellation = true;
                    worker.DoWork += (sender, e) =>
                    {
                        // totalItems and the item snapshot are taken once before the worker
                        // starts, so the loop covers only the items shown when the copy was
                        // confirmed.
                        for (int i = 0; i < totalItems; i++)
                        {
                            if (shouldCancelMarkupCopy)
                            {
                                break;
                            }

                            // The Markup setter is called on the UI thread, so any handlers it
                            // raises also run there.
                            Application.Current.Dispatcher.Invoke(() => itemsToUpdate[i].Markup = item.Markup);

                            // Adds about 10 ms per item, so 500 items take at least about five
                            // seconds.
                            System.Threading.Thread.Sleep(10);

                            if (isReportingProgress)
                            {
                                // Reports the zero-based index as the percentage value, so 10
                                // items end with a report of 9.
                                worker.ReportProgress(i);
                            }
                        }
                    };

                    // The worker is started from the UI thread, so this handler runs there. It
                    // copies the value into ProgressValue and forwards it to the busy dialog.
                    worker.ProgressChanged += (sender, e) =>
                    {
                        // A zero report that carries an int UserState sets the maximum before the
                        // value is reported.
                        if (e.ProgressPercentage == 0 && e.UserState != null)
                        {
                            ProgressMaximum = (int)e.UserState;

                            ReportProgress(0, ProgressMaximum);
                        }

                        ProgressValue = e.ProgressPercentage;

                        ReportProgress(ProgressValue, ProgressMaximum);
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // catch exceptions
                        if (e.Cancelled == false && (e.Error ?? e.Result) is Exception x)
                        {
                            // Shown when the worker failed or its result is an exception. Stopping
                            // through the cancel flag ends the loop normally, so the completion
                            // message appears in that case.
                            ShowNotification(x.Message, NotificationMessageType.Error);
                        }
                        else
                        {
                            ShowNotification(TranslationService.GetTranslation("PriceLists.CopyMarkup.Completed"), NotificationMessageType.Info);
                        }

                        // Cleanup runs whether or not a dialog was shown. It clears the busy
                        // state, the in-progress guard and the cancel flag, so a later copy can
                        // start.
                        IsBusy = false;

                        _isMarkupCopyInProgress = false;

                        EventAggregator.Instance.GetEvent<BusyEvent>().Publish(null);

                        shouldCancelMarkupCopy = false;
                    };

                    // Returns at once; the rows are updated later through the dispatcher.
                    worker.RunWorkerAsync();
                }
            }
        }

        #endregion Mark-ups


        public bool IsGridLocked { get; set; }

        /// <summary>
        /// Read only when SelectedItem changes, so changing this value does not update IsGridLocked
        /// until the next selection.
        /// </summary>
        public bool IsContentEnabled { get; set; }

        /// <summary>
        /// Iterator, so nothing runs until Items is filled. In search mode, products matching the
        /// text and search type are returned; otherwise, products whose group id is in groupIds are
        /// returned.
        /// </summary>
        private IEnumerable<PriceListItemViewModel> FindMatchesBySelectedType(string searchText)
        {
            // NOTE: cache search state, so that it is not evaluated for each item

            var currentSearchInProgress = IsSearchInProgress;
            // Captured once, so the branch taken for every item is decided at the start of
            // enumeration.
            var isSearchGroupSelected = SelectedGroup == SearchViewModel;

            for (var i = 0; i < SelectedItem.Items.Count; i++)
            {
                // NOTE: stop async enumeration if search text has changed
                if (searchText != SearchText)
                {
                    break;
                }

                // The count and the items are read from SelectedItem on each loop step, not taken
                // from a snapshot.
                var item = SelectedItem.Items[i];

                // NOTE: perform text search
                if (currentSearchInProgress && isSearchGroupSelected)
                {
                    if (item.Item.Product.IsMatch(searchText, ProductSearchType))
                    {
                        yield return item;
                    }
                }
                // NOTE: products of the selected groups, no text search
                else
                {
                    // A product with no group looks up null, so it matches only if groupIds
                    // contains a null id.
                    if (groupIds.Contains(item.Item.Product.Group?.Id))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Clears one custom price without asking first. Failures are logged and shown rather than
        /// thrown.
        /// </summary>
        internal void ResetPriceFor(PriceListItemViewModel priceListItemViewModel)
        {
            try
            {

                priceListItemViewModel.ClearCustomPrice();

                ShowNotification(TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.Delete.Deleted"), NotificationMessageType.Info);
            }
            catch (Exception e)
            {
                logger.Error(e);
                ShowNotification(e.Message, NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// After a warning confirmation, clears every custom price for the product and pushes the
        /// returned item into the other loaded lists.
        /// </summary>
        internal void ResetAllPricesFor(PriceListItemViewModel priceListItemViewModel)
        {
            var message = string.Format(TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.DeleteAll.Confirm"), priceListItemViewModel.Item.Product.Name);

            if (ShowDialog(message, TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.DeleteAll"), MessageBoxButton.YesNo, DialogType.Warning) == true)
            {
                try
                {
                    var newItem = priceListItemViewModel.ClearAllCustomPrices();

                    // also update pricing in loaded lists (update if fallback)

                    foreach (var priceList in PriceLists)
                    {
                        // Only stored lists with loaded items are touched. The default entry and
                        // lists not yet loaded are skipped.
                        if (priceList.PriceList.Id != null && priceList.AreItemsLoaded)
                        {
                            var existingItem = priceList.Items.FirstOrDefault(x => x.Item.Product.Id.Equals(priceListItemViewModel.Item.Product.Id));

                            existingItem?.UpdatePricesFrom(newItem, false);

                            // Runs after the price update and is skipped, like that update, when
                            // the list has no row for the product.
                            existingItem?.SetFallbackProductFrom(newItem);
                        };
                    }

                    // notify about changes
                    NotifyChangesForDefaultPriceList(newItem);

                    ShowNotification(TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.DeleteAll.Deleted"), NotificationMessageType.Info);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    ShowNotification(e.Message, NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Looks up the active price list for the current cash register and publishes the changed
        /// item with that list's Id. Nothing is published if there is no active list or its Id is
        /// null.
        /// </summary>
        private void NotifyChangesForDefaultPriceList(PriceListItem item)
        {
            var activePriceList = Service.GetActivePriceList(OrderFacade.Instance.GetCashRegister());

            if (activePriceList?.Id != null)
            {
                EventAggregator.Instance.GetEvent<PriceListPriceChangedEvent>().Publish(new PriceListPriceChangedEventArgs(activePriceList.Id, item));
            }
        }
    }


    /// <summary>
    /// Wraps one PriceList for binding, saving and lazy loading of its items.
    /// </summary>
    public class PriceListViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PriceListViewModel>();
        #region Members

        private PriceList _priceList;
        private List<PriceListItemViewModel> _items;

        /// <summary>
        /// Protected so that subclasses can use it in their GetItems override.
        /// </summary>
        protected IPriceListService Service => BrinevexContainer.Resolve<IPriceListService>();

        #endregion Members

        #region Constructor

        public PriceListViewModel()
        {
        }

        public PriceListViewModel(PriceList priceList)
        {
            PriceList = priceList;
        }
        #endregion Constructor

        /// <summary>
        /// The first read replaces PriceList.Items and fills it from GetItems. The model and the
        /// row view models then share the same PriceListItem objects, and each row gets this list's
        /// Id. Later reads return the cached rows, so reloading needs a new instance.
        /// </summary>
        public List<PriceListItemViewModel> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<PriceListItemViewModel>();

                    PriceList.Items = new List<PriceListItem>();

                    // NOTE: load items
                    foreach (var priceListItem in GetItems())
                    {
                        PriceList.Items.Add(priceListItem);

                        _items.Add(new PriceListItemViewModel(priceListItem, PriceList.Id));
                    }
                }

                return _items;
            }
        }

        /// <summary>
        /// True once Items has been read. Other code checks it to update only lists that are
        /// already loaded, without starting a load.
        /// </summary>
        public bool AreItemsLoaded => _items != null;

        protected virtual IEnumerable<PriceListItem> GetItems() => Service.GetItems(PriceList.Id);

        /// <summary>
        /// Returns false and shows the error instead of throwing when the service fails.
        /// </summary>
        internal bool Save()
        {
            logger.Debug("Saving price list " + PriceList.Name);
            try
            {
                BrinevexContainer.Resolve<IPriceListService>().Save(PriceList);

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e);

                ShowNotification(e.Message, NotificationMessageType.Error);

                return false;
            }
        }

        #region Bindings

        /// <summary>
        /// The getter allows a missing model, but the setter writes straight to _priceList. A
        /// PriceList must be assigned, or created through the PriceList getter, before Name is set.
        /// </summary>
        [Required()]
        public string Name
        {
            get => _priceList?.Name;
            set
            {
                _priceList.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool ArePromotionsAllowed
        {
            get => _priceList?.ArePromotionsAllowed ?? false;
            set
            {
                _priceList.ArePromotionsAllowed = value;
                OnPropertyChanged(nameof(ArePromotionsAllowed));
            }
        }


        /// <summary>
        /// The getter creates an empty PriceList on first need. The setter raises a change with an
        /// empty name, which in WPF refreshes every binding on this object.
        /// </summary>
        public PriceList PriceList
        {
            get => _priceList ?? (_priceList = new PriceList());
            set
            {
                _priceList = value;

                OnPropertyChanged(string.Empty);
            }
        }

        #endregion Bindings
    }

    /// <summary>
    /// Default entry whose rows come from all product prices instead of a stored list's items. It
    /// is used for the entry with a null Id.
    /// </summary>
    public class DefaultPriceListViewModel : PriceListViewModel
    {
        public DefaultPriceListViewModel(PriceList priceList) : base (priceList)
        {
        }

        protected override IEnumerable<PriceListItem> GetItems() => Service.GetProductsPrices();
    }
}
