/*
 * A PosItem with a sold quantity; IsGroup is always false.
 */
namespace Brinevex.Pos.Core.Models.Reporting
{
    public class SoldItem : PosItem
    {
        public decimal Quantity { get; set; }

        public override bool IsGroup => false;
    }
}
