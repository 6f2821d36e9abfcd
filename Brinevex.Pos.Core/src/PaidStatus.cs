namespace Brinevex.Pos.Core
{
    /// <summary>
    /// None (0) is distinct from Unpaid (1), so the default means unknown rather than unpaid.
    /// NotPaid is another name of Unpaid.
    /// </summary>
    public enum PaidStatus
    {
        None = 0,
        Unpaid = 1,
        Paid = 2,
        NotPaid = Unpaid
    }
}
