namespace Brinevex.Pos.PriceLists.Models
{
    /// <summary>
    /// Item flattened with its owning list's identity and promotion flag. Unlike PriceList,
    /// ArePromotionsAllowed here defaults to false when unset.
    /// </summary>
    public class PriceListItemExtended : PriceListItem
    {
        public object PriceListId { get; set; }

        public string PriceListName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether promotions and campaigns are allowed for the price list.
        /// </summary>
        /// <value>
        ///   <c>true</c> if promotions are allowed; otherwise, <c>false</c>.
        /// </value>
        public bool ArePromotionsAllowed { get; set; }
    }

}
