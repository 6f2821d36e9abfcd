/*
 * Names two price change options, each with an alias.
 */
namespace Brinevex.Pos.Core
{
    public enum PriceChangeOption
    {
        Markup = 0,
        SalePrice,
        /// <summary>
        /// UpdateMarkup and UpdateSalePrice are other names of Markup and SalePrice.
        /// </summary>
        UpdateMarkup = Markup,
        UpdateSalePrice = SalePrice
    }
}
