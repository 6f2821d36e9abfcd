namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Where a sales document originated: the cash register, management, or an import.
    /// </summary>
    public enum DocumentSource
    {
        CashRegister,
        Management,
        Import
    }
}
