namespace Brinevex.Pos.Core
{
    /// <summary>
    /// None (0) is distinct from Unpaid (1), so the default means unknown rather than unpaid.
    /// </summary>
    public enum PaidStatus
    {
        None = 0,
        Unpaid = 1,
        Paid = 2
    }
}
