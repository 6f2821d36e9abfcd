namespace Brinevex.Pos.Core
{
    public enum PriceChangeOption
    {
        Markup = 0,
        SalePrice
    }
}
