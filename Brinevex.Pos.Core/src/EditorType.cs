namespace Brinevex.Pos.Core
{
    /// <summary>
    /// An unset EditorType is Standard, because it is the first member. InventoryCount and
    /// Stocktake are other names of Inventory, CreditNote of LossAndDamage.
    /// </summary>
    public enum EditorType
    {
        Standard,
        Inventory,
        LossAndDamage,
        InventoryCount = Inventory,
        Stocktake = Inventory,
        CreditNote = LossAndDamage
    }
}
