/*
 * Lets the user reorder the products or the subgroups of the selected product group and saves the
 * new ranks through IProductService. Items holds the selected group's entries sorted by rank. Each
 * add or move in Items renumbers ranks from the affected position on and records the entries it
 * touched in ChangedItems, while IsBusy suppresses this during reloads. Reset zeroes ranks across
 * all groups and flags a full reset instead. Save writes either the reset or each recorded rank on
 * a BackgroundWorker, reports progress through busy events, then clears the pending state and asks
 * for a restart on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Common;
using System.Threading;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Common.Events;
using System.ComponentModel.DataAnnotations;
using Brinevex.Common.Text;
using Brinevex.Pos.ViewModels;
using System.Collections.Specialized;
using System.ComponentModel.Design;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class ProductsSorterViewModel : ProductItemsProviderViewModelBase
    {
        public RelayCommand MoveToTop { get; set; }
        public RelayCommand MoveToBottom { get; set; }
        public RelayCommand Reset { get; set; }

        public ObservableCollection<ProductEntityViewModelBase> Items { get; } = new ObservableCollection<ProductEntityViewModelBase>();        
        /// <summary>
        /// Keys are "G-" or "P-" plus the entity id, so a group and a product with the same id stay
        /// separate. Repeated moves of one entry keep a single record holding its latest rank.
        /// </summary>
        private Dictionary<string, ProductEntityViewModelBase> ChangedItems { get; set; } = new Dictionary<string, ProductEntityViewModelBase>();

        /// <summary>
        /// Set by a confirmed reset and cleared by any later reorder, by a save or by a confirmed
        /// refresh. While it is set, Save sends one ResetRank call instead of the individual ranks.
        /// </summary>
        private bool isResetRequested = false;

        public ProductsSorterViewModel()
            : base()
        {
            if (!IsInDesignMode)
            {
                // Both move commands are enabled only while an entry is selected, and the
                // collection handler is attached only outside design mode.
                this.MoveToTop = new RelayCommand(x => OnMoveToTop(), x => this.SelectedItem != null);
                this.MoveToBottom = new RelayCommand(x => OnMoveToBottom(), x => this.SelectedItem != null);
                this.Reset = new RelayCommand(x => OnReset());

                this.Items.CollectionChanged += OnItemsCollectionChanged;
            }
        }

        private void OnReset()
        {
            // A dismissed dialog yields null, which ?? false treats as No.
            if (this.ShowDialog(TranslationService.GetTranslation("Management.Products.Sort.Reset.Confirmation"),
                TranslationService.GetTranslation("Management.Products.Sort.Reset.Confirmation.Title"), MessageBoxButton.YesNo,
                DialogType.Warning) ?? false)
            {
                // Every top-level group is reset recursively, not only the group currently shown.
                foreach (var item in this.ProductGroups)
                {
                    ResetGroupRank(item);
                }

                this.isResetRequested = true;
            }
        }

        /// <summary>
        /// Zeroes the group's rank, then recurses into child groups and zeroes leaf items directly,
        /// so the whole subtree ends at rank 0.
        /// </summary>
        private void ResetGroupRank(ProductGroupViewModel item)
        {
            item.Rank = 0;

            foreach (var subItem in item.Items)
            {
                if (subItem is ProductGroupViewModel)
                {
                    ResetGroupRank(subItem as ProductGroupViewModel);
                }
                else
                {
                    subItem.Rank = 0;
                }
            }
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reloads in OnSelectedGroupChanged hold IsBusy, so filling Items there is not taken
            // as a user reorder.
            if (this.IsBusy)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Move)
            {
                // The added or moved entry becomes the selection, which keeps the move commands
                // pointed at it.
                this.SelectedItem = (e.NewItems[0] as ProductEntityViewModelBase);

                // Renumbering starts at the lower of the new index and the entry's old rank,
                // because positions before that are unchanged. Example: moving the entry of rank 7
                // to index 2 renumbers from 2, and moving the entry of rank 2 to the bottom of 10
                // renumbers positions 2 to 9.
                for (var i = e.NewStartingIndex < (this.SelectedItem as ProductEntityViewModelBase).Rank
                    ? e.NewStartingIndex
                    : (this.SelectedItem as ProductEntityViewModelBase).Rank; i < this.Items.Count; i++)
                {
                    // Only entries whose rank differs from their position are updated and
                    // recorded.
                    if (i != Items[i].Rank)
                    {
                        this.Items[i].Rank = i;

                        ChangedItems[$"{(this.Items[i].Item.IsGroup ? "G" : "P")}-{this.Items[i].Item.Id}"] = this.Items[i];
                    }
                }

                // A manual reorder after a reset cancels the pending reset, so Save then sends
                // individual ranks.
                this.isResetRequested = false;

                OnPropertyChanged(nameof(this.HasChanges));
            }
        }

        private void OnMoveToTop()
        {
            var oldIndex = Items.IndexOf(this.SelectedItem);

            // Index 0 is already the top and -1 means the selection is not in Items, so both are
            // skipped. Move raises a Move change, which renumbers the ranks.
            if (oldIndex > 0)
            {
                Items.Move(oldIndex, 0);
            }
        }

        private void OnMoveToBottom()
        {
            var oldIndex = Items.IndexOf(this.SelectedItem);

            // An item already at the bottom, or not found (-1), is left in place.
            if (oldIndex >= 0 && oldIndex < Items.Count - 1)
            {
                Items.Move(oldIndex, Items.Count - 1);
            }
        }

        protected override void OnSelectedGroupChanged()
        {
            base.OnSelectedGroupChanged();
            
            // IsBusy is held while Items is cleared and refilled, so OnItemsCollectionChanged
            // ignores these adds.
            this.IsBusy = true;
            this.Items.Clear();

            if (this.SelectedGroup != null)
            {
                // Entries are listed by their current rank and filtered to products only or
                // subgroups only, depending on IsSortingProducts.
                foreach (var item in this.SelectedGroup.Items.OrderBy(x => x.Rank))
                {
                    if (this.IsSortingProducts && !item.Item.IsGroup)
                    {
                        Items.Add(item);
                    }
                    else if (!this.IsSortingProducts && item.Item.IsGroup)
                    {
                        Items.Add(item);
                    }
                }
            }

            this.IsBusy = false;
            OnPropertyChanged(nameof(HasItems));
        }

        public bool HasItems
        {
            // Counts as having items while a load is in progress, even when Items is still empty.
            get { return this.IsLoadingItems || this.Items.Any(); }
        }

        private bool _isSortingProducts = true;

        public bool IsSortingProducts
        {
            get { return this._isSortingProducts; }
            set
            {
                if (this._isSortingProducts != value)
                {
                    this._isSortingProducts = value;
                    this.OnPropertyChanged(nameof(IsSortingProducts));
                    // Switching between products and groups reloads Items for the same selected
                    // group.
                    this.OnSelectedGroupChanged();
                }
            }
        }

        private static readonly Brinevex.Common.Logging.ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger<ProductsSorterViewModel>();

        public bool HasChanges
        {
            get { return this.isResetRequested || ChangedItems.Any(); }
        }

        public void Save()
        {
            // Nothing is saved while a reload or another save holds IsBusy.
            if (this.IsBusy || (!HasChanges && !isResetRequested))
            {
                return;
            }

            this.IsBusy = true;

            var changesTotal = ChangedItems.Count;
            // Progress is reported only for itemized saves of more than 100 changes. Example: 150
            // changes show a bar with maximum 150, while 40 changes or a reset show a plain busy
            // message.
            var shouldReportProgress = !this.isResetRequested && changesTotal > 100;

            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload()
            {
                IsBusy = true,
                Message = TranslationService.GetTranslation("Management.Products.Sort.Progress"),
                ReportsProgress = shouldReportProgress,
                ProgressValue = 0,
                ProgressMaximum = changesTotal
            });

            using (var worker = new System.ComponentModel.BackgroundWorker()
            {
                WorkerReportsProgress = true
            })
            {
                worker.DoWork += (sender, e) =>
                {
                    // wait a bit so the progress dialog has some time to open and invoke
                    // UI synchronization context. Otherwise it will probably close due to small number of changes
                    if (!shouldReportProgress)
                    {
                        Thread.Sleep(500);
                    }

                    var service = BrinevexContainer.Resolve<IProductService>();

                    // A reset is a single service call, whatever ChangedItems holds.
                    if (isResetRequested)
                    {
                        service.ResetRank();
                    }
                    else
                    {
                        var changesSaved = 0;

                        foreach (var item in this.ChangedItems)
                        {
                            changesSaved++;

                            if (item.Value.Item.IsGroup)
                            {
                                service.SetProductGroupRank(item.Value.Item.Id, item.Value.Rank);
                            }
                            else
                            {
                                service.SetProductRank(item.Value.Item.Id, item.Value.Rank);
                            }

                            if (shouldReportProgress)
                            {
                                // The count of saved changes is passed in the progress slot and
                                // read back as ProgressPercentage, against the maximum
                                // changesTotal.
                                worker.ReportProgress(changesSaved);
                            }
                        }
                    }

                    // Pending state is cleared only after every write returns. If a service call
                    // throws, the flag and the recorded changes stay, so HasChanges remains true.
                    isResetRequested = false;

                    ChangedItems.Clear();
                };

                worker.ProgressChanged += (sender, e) =>
                {
                    EventAggregator.Instance.GetEvent<BusyProgressEvent>().Publish(new BusyProgressPayload()
                    {
                        ProgressMaximum = changesTotal,
                        ProgressValue = e.ProgressPercentage,
                    });
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        logger.Error(e.Error);
                        this.ShowNotification(e.Error.Message, NotificationMessageType.Error);
                    }
                    else
                    {
                        // show notification
                        this.ShowNotification(TranslationService.GetTranslation("Management.Products.Sort.Success"),
                            NotificationMessageType.Success);

                        // Success requests an application restart with the new order.
                        EventAggregator.Instance.GetEvent<RestartRequiredEvent>().Publish(new RestartRequiredPayload(true));
                    }

                    // Publishing a null BusyEvent closes the busy indicator opened before the
                    // worker started, on both success and error.
                    EventAggregator.Instance.GetEvent<BusyEvent>().Publish(null);
                    this.IsBusy = false;

                    // HasChanges is re-announced so bindings see the cleared state.
                    OnPropertyChanged(nameof(HasChanges));
                };

                worker.RunWorkerAsync();
            }
        }

        public override void OnRefresh()
        {
            if (this.HasChanges)
            {
                // Only an explicit No (false) keeps the pending changes. Yes or a dismissed dialog
                // (null) discards them before the reload.
                if (this.ShowDialog(TranslationService.GetTranslation("Management.Products.Sort.UnsavedChanges"),
                    TranslationService.GetTranslation("Management.Products.Sort.UnsavedChanges.Title"), MessageBoxButton.YesNo,
                    DialogType.Warning) == false)
                {
                    return;
                }

                this.ChangedItems.Clear();
                this.isResetRequested = false;
                this.OnPropertyChanged(nameof(HasChanges));
            }

            base.OnRefresh();
        }
    }
}
