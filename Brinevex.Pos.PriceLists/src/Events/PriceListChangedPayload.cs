/*
 * Read-only holder pairing a changed PriceList with the EditMode of the change, used as the
 * payload of PriceListChangedEvent.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.PriceLists.Models;

namespace Brinevex.Pos.PriceLists.Events
{
    public class PriceListChangedPayload
    {
        private readonly EditMode editMode;
        private readonly PriceList priceList;

        /// <summary>
        /// Neither argument is checked, so a null price list is stored and returned as given.
        /// </summary>
        public PriceListChangedPayload(PriceList priceList, EditMode editMode)
        {
            this.editMode = editMode;
            this.priceList = priceList;
        }

        public EditMode EditMode
        {
            get
            {
                return this.editMode;
            }
        }

        public PriceList PriceList
        {
            get
            {
                return this.priceList;
            }
        }
    }
}
