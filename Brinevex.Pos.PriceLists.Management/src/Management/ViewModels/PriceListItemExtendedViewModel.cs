/*
 * Extends the base item view model so that price and markup edits are only marked locally instead
 * of being saved through the price list service. Any edit sets HasChanges, which also makes the
 * item stop showing as a fallback, and clears the custom-price-deleted flag. The constructor
 * passes the item's own PriceListId to the base, and PriceListName falls back to a translated
 * label.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.PriceLists.Models;
namespace Brinevex.Pos.PriceLists.Management.ViewModels
{
    public class PriceListItemExtendedViewModel : PriceListItemViewModel
    {
        private bool _isCustomPriceDeleted;

        public PriceListItemExtendedViewModel(PriceListItemExtended item) : base(item, item.PriceListId)
        {
            this.ItemExtended = item;
            // When the item has no price list name, a translated products label is shown instead.
            this.PriceListName = item.PriceListName ?? TranslationService.GetTranslation("PriceLists.PriceList.Products");
        }

        #region Properties

        public bool IsPriceList => ItemExtended.PriceListId != null;

        public PriceListItemExtended ItemExtended { get; }

        public bool HasChanges { get; set; } = false;

        public override bool IsFallback
        {
            get
            {
                // An edited item is no longer shown as a fallback, even while its Id is still
                // null.
                return base.IsFallback && this.HasChanges == false;
            }
        }

        public bool IsCustomPriceDeleted
        {
            get { return this._isCustomPriceDeleted; }
            set
            {
                _isCustomPriceDeleted = value;

                this.OnPropertyChanged(nameof(IsCustomPriceDeleted));
            }
        }

        public string PriceListName { get; }
        #endregion

        /// <summary>
        /// Does not call the base, so no Service.Save happens here; the edit is only flagged, and
        /// any pending custom-price deletion is cancelled.
        /// </summary>
        protected override void OnPriceOrMarkupChanged()
        {
            this.HasChanges = true;
            this.IsCustomPriceDeleted = false;
        }
    }
}
