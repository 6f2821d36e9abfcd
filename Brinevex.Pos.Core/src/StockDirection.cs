namespace Brinevex.Pos.Core
{
    /// <summary>
    /// None (0) is the default and means no stock movement. Into and Minus are other names of In
    /// and Out.
    /// </summary>
    public enum StockDirection
    {
        None = 0,
        In,
        Out,
        Into = In,
        Minus = Out
    }
}
