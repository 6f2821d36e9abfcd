namespace Brinevex.Pos.Core
{
    /// <summary>
    /// An unset EditorType is Standard, because it is the first member.
    /// </summary>
    public enum EditorType
    {
        Standard,
        Inventory,
        LossAndDamage
    }
}
