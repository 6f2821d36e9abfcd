/*
 * Shows the prices one product has across price lists and lets the user drop custom prices before
 * saving. Setting Product loads one entry per price from the service, and the entry that is not a
 * price-list one holds the default price. Deleting a price only copies that default price and
 * markup into the entry and flags it; nothing reaches the service until Save, which deletes
 * flagged stored entries and saves every other changed entry to its price list.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Management.ViewModels
{
    public class ProductPricesViewModel : ViewModelBase
    {
        private Product product;

        private IPriceListService Service
        {
            get => BrinevexContainer.Resolve<IPriceListService>();
        }

        public RelayCommand DeletePrice { get; set; }

        public RelayCommand DeleteAllPrices { get; set; }

        public ProductPricesViewModel()
        {
            if (!IsInDesignMode)
            {
                DeletePrice = new RelayCommand(x => OnDeleteSelectedPrice(SelectedItem),

                    x => IsUsingCustomPrice(SelectedItem));

                DeleteAllPrices = new RelayCommand(x => OnDeleteAllPrices(),

                    x => HasCustomPrices);
            }
        }

        /// <summary>
        /// A null item gives false. An entry counts as custom when it belongs to a price list, is
        /// either not a fallback or has unsaved edits, and has not yet been flagged for deletion.
        /// </summary>
        private bool IsUsingCustomPrice(PriceListItemExtendedViewModel item)
        {
            return item?.IsPriceList == true && (!item?.IsFallback == true || item?.HasChanges == true) && item.IsCustomPriceDeleted == false;
        }

        /// <summary>
        /// Set true while Product loads if any entry is a price-list one; DeleteAllPrices is
        /// enabled only then.
        /// </summary>
        public bool HasCustomPrices { get; private set; }

        private void OnDeleteAllPrices()
        {
            bool hasChanges = false;

            // ToList takes a snapshot first, because deleting changes the same properties the
            // filter reads.
            foreach (var item in Items
                .Where(x => x.IsPriceList && (x.HasChanges || IsUsingCustomPrice(x)))
                .ToList())
            {
                OnDeleteSelectedPrice(item);

                hasChanges = true;
            }

            if (hasChanges)
            {
                ShowNotification(TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.DeleteAll.DeletionScheduled"), NotificationMessageType.Success);
            }
            else
            {
                ShowNotification(TranslationService.GetTranslation("PriceLists.PriceList.Items.Item.DeleteAll.NoItems"), NotificationMessageType.Notice);
            }
        }

        private void OnDeleteSelectedPrice(PriceListItemExtendedViewModel item)
        {
            // First throws if there is no default entry, so Items must hold at least one
            // non-price-list entry.
            PriceListItemExtendedViewModel defaultItem = Items.First(x => !x.IsPriceList);

            item.Price = defaultItem.Price;
            item.Markup = defaultItem.Markup;
            item.IsCustomPriceDeleted = true;
        }

        public Product Product
        {
            get => product;
            set
            {
                // Reloading happens only for a different product; value must not be null, since
                // value.Id is read.
                if (product != value)
                {
                    product = value;

                    Items = new ObservableCollection<PriceListItemExtendedViewModel>();

                    foreach (var price in Service.GetProductPrices(value.Id))
                    {
                        var vm = new PriceListItemExtendedViewModel(price);

                        Items.Add(vm);

                        if (vm.IsPriceList)
                        {
                            HasCustomPrices = true;
                        }
                    }

                    // Tax-inclusive products with taxes show cost after tax, rounded by
                    // DecimalHelper; all others show the stored cost.
                    if (product.IsTaxInclusivePrice && product.Taxes.Any())
                    {
                        DisplayCostPrice = DecimalHelper.Round(TaxHandlerResolver.GetInstance().GetPriceAfterTax(product.Cost, product.Taxes));
                    }
                    else
                    {
                        DisplayCostPrice = product.Cost;
                    }

                    OnPropertyChanged(nameof(Product));
                    OnPropertyChanged(nameof(DisplayCostPrice));
                    OnPropertyChanged(nameof(Items));
                    OnPropertyChanged(nameof(HasCustomPrices));
                }
            }
        }

        public decimal DisplayCostPrice { get; private set; }

        public PriceListItemExtendedViewModel SelectedItem { get; set; }

        public ObservableCollection<PriceListItemExtendedViewModel> Items { get; set; }

        internal System.Collections.Generic.IEnumerable<PriceListItemExtendedViewModel> ChangedItems
        {
            // Deferred query, so each enumeration reflects the edits made up to that point.
            get => Items.Where(x => x.HasChanges);
        }

        internal void Save()
        {
            foreach (var item in ChangedItems)
            {
                if (item.IsCustomPriceDeleted)
                {
                    // A flagged entry without an Id was never stored, so nothing is sent for it.
                    if (item.Item.Id != null)
                    {
                        Service.Delete(item.Item);

                        // Reset Id to enable saving again
                        item.Item.Id = null;
                    }
                }
                else
                {
                    // Every other changed entry is saved against the price list its extended item
                    // names.
                    Service.Save(item.Item, item.ItemExtended.PriceListId);
                }
            }
        }
    }
}
