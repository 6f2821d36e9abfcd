namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A customer's discount on a product or a product group.
    /// </summary>
    public class CustomerDiscount
    {
        public DiscountTarget DiscountType { get; set; }

        public PosItem Item { get; set; }

        public object ItemId => Item?.Id;

        public decimal Value { get; set; }
    }
}
