namespace Brinevex.Pos.Core
{
    /// <summary>
    /// AfterTax is 0, so it is the default rule when none has been set. OnTotal, a discount on
    /// the total with its tax, is another name of AfterTax.
    /// </summary>
    public enum DiscountApplyRule
    {
        AfterTax,
        BeforeTax,
        OnTotal = AfterTax
    }
}
