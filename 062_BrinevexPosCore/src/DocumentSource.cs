namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Where a sales document originated: the cash register or management.
    /// </summary>
    public enum DocumentSource
    {
        CashRegister,
        Management
    }
}
