namespace Brinevex.Pos.Core
{
    /// <summary>
    /// None (0) is the default and means no stock movement.
    /// </summary>
    public enum StockDirection
    {
        None = 0,
        In,
        Out
    }
}
