namespace Brinevex.Pos.Core
{
    /// <summary>
    /// AfterTax is 0, so it is the default rule when none has been set.
    /// </summary>
    public enum DiscountApplyRule
    {
        AfterTax,
        BeforeTax
    }
}
