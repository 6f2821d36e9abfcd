namespace Brinevex.Pos.Core
{
    /// <summary>
    /// If new values are added, make sure to modify the db script so it contain these values.
    /// </summary>
    public enum PriceType
    {
        /// <summary>
        /// The numbers are explicit, so stored values keep their meaning when members are
        /// reordered.
        /// </summary>
        CostPrice = 0,
        SalePrice = 1,
        LastPurchasePrice = 2
    }
}
