/*
 * Chooses which price holds when cost changes; each longer name aliases Markup (0) or SalePrice
 * (1).
 */
namespace Brinevex.Pos.MovingAveragePrice
{
    public enum MovingAveragePriceChangeOption
    {
        Markup,
        SalePrice,
        MarkupStaysTheSame = Markup,
        SalePriceStaysTheSame = SalePrice
    }
}
