/*
 * Wraps a PriceListItem for editing one product's price and markup within a price list. Setting
 * Price recomputes Markup, and setting Markup recomputes Price. Both values are written to the
 * item and its product, then OnPriceOrMarkupChanged runs, which by default saves through the
 * container-resolved price list service. NotifyChanges then publishes PriceListPriceChangedEvent
 * and raises property changes. The clearing methods delete custom prices through the service and
 * reload the fallback item for the same product id.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.ViewModels;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Management.ViewModels
{
    public class PriceListItemViewModel : PropertyChangedNotifier
    {
        private readonly object priceListId;
        private readonly PriceListItem item;
        /// <summary>
        /// Resolved from the container on every access; nothing is cached.
        /// </summary>
        private static IPriceListService Service => BrinevexContainer.Resolve<IPriceListService>();

        #region Constructors

        public PriceListItemViewModel(PriceListItem item, object priceListId)
        {
            this.item = item;
            this.priceListId = priceListId;

            // DisplayCostPrice is fixed at construction: for a tax-inclusive product with at least
            // one tax it is the cost after tax, rounded; otherwise it is the raw cost.
            if (item.Product.IsTaxInclusivePrice && item.Product.Taxes.Any())
            {
                DisplayCostPrice = TaxHandlerResolver.GetInstance().GetPriceAfterTax(item.Product.Cost, item.Product.Taxes).Round();
            }
            else
            {
                DisplayCostPrice = item.Product.Cost;
            }
        }
        #endregion

        private void NotifyChanges()
        {            
            // The event carries this view model's price list id and item, and is published before
            // the property notifications below.
            EventAggregator.Instance.GetEvent<PriceListPriceChangedEvent>().Publish(new PriceListPriceChangedEventArgs(this.priceListId, this.Item));

            this.OnPropertyChanged(nameof(Price));
            this.OnPropertyChanged(nameof(Markup));
            this.OnPropertyChanged(nameof(IsFallback));
            this.OnPropertyChanged(nameof(IsNegativeMarkup));
        }

        #region Properties

        public PriceListItem Item => this.item;

        public string Code => this.Item.Product.Code;

        public string Name => this.Item.Product.Name;

        public decimal Cost => this.Item.Product.Cost;
        public decimal DisplayCostPrice { get; }

        public bool IsTaxInclusivePrice => this.Item.Product.IsTaxInclusivePrice;

        public TaxList Taxes => this.Item.Product.Taxes;

        public virtual bool IsFallback
        {
            get
            {
                // True only when the view belongs to a price list (non-null id) and the item has
                // no Id.
                return this.priceListId != null && this.Item.Id == null;
            }
        }

        public decimal Price
        {
            get
            {
                return this.Item.Price;
            }
            set
            {
                // Writing back an unchanged value skips the save, the event and the notifications.
                if (this.Item.Price != value)
                {
                    // Price is set on the product first, then markup is derived from the product's
                    // cost and sale price and copied to both the item and the product.
                    this.Item.Price = this.Item.Product.Price = value;
                    this.Item.Markup = this.Item.Product.Markup = this.Item.Product.GetMarkupFromCostAndSalePrice();

                    this.OnPriceOrMarkupChanged();

                    NotifyChanges();
                }

            }
        }

        public decimal Markup
        {
            get
            {
                return this.Item.Markup;
            }
            set
            {
                if (this.Item.Markup != value)
                {
                    this.Item.Markup = this.Item.Product.Markup = value;
                    // The new sale price is computed from DisplayCostPrice, so for tax-inclusive
                    // products the tax-adjusted cost is the basis, not Cost.
                    this.Item.Price = this.Item.Product.Price = this.Item.Product.GetSalePriceBasedOnCostAndMarkup(DisplayCostPrice);

                    this.OnPriceOrMarkupChanged();

                    NotifyChanges();
                }

            }
        }

        /// <summary>
        /// Reads the markup straight from the wrapped item.
        /// </summary>
        public bool IsNegativeMarkup => item.Markup < 0;


        #endregion

        protected virtual void OnPriceOrMarkupChanged()
        {
            Service.Save(this.Item, this.priceListId);
        }

        public override string ToString()
        {
            return this.Item?.Product?.Name ?? base.ToString();
        }

        /// <summary>
        /// Copies only price and markup; the product and Id stay as they are. With shouldNotify
        /// false, no event is published and no property changes are raised.
        /// </summary>
        internal void UpdatePricesFrom(PriceListItem item, bool shouldNotify = true)
        {
            this.Item.Price = item.Price;
            this.Item.Markup = item.Markup;

            if (shouldNotify)
            {
                this.NotifyChanges();
            }
        }

        internal void SetFallbackProductFrom(PriceListItem fallbackItem)
        {
            // Takes the fallback's product object so that later edits write to it.
            this.Item.Product = fallbackItem.Product;

            // Clear item id so it's not overwrited when copying
            this.Item.Id = null;
        }

        /// <summary>
        /// Deletes this item's custom price, then reloads the item for the same product id. First()
        /// throws InvalidOperationException if the service returns nothing. The view then switches
        /// to that item's product and prices.
        /// </summary>
        internal void ClearCustomPrice()
        {
            Service.Delete(this.Item);

            var fallbackItem = Service.GetItemsByProductIds(this.priceListId, new[] { this.Item.Product.Id }).First();

            this.SetFallbackProductFrom(fallbackItem);
            this.UpdatePricesFrom(fallbackItem);
        }

        /// <summary>
        /// Unlike ClearCustomPrice, this leaves this view model untouched and returns the reloaded
        /// fallback item for the caller to apply.
        /// </summary>
        internal PriceListItem ClearAllCustomPrices()
        {
            Service.DeleteAll(this.Item);

            var fallbackItem = Service.GetItemsByProductIds(this.priceListId, new[] { this.Item.Product.Id }).First();

            return fallbackItem;
        }
    }
}
