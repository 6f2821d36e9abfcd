/*
 * Selects whether the wizard moves a changed price up or down to the rounding step.
 */
namespace Brinevex.Pos.PriceLists.Management
{
    public enum PriceRoundingType
    {
        HigherValue,
        LowerValue
    }
}
