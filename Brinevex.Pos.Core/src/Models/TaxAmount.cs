namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// An amount of one tax, summed over the items that carry it.
    /// </summary>
    public class TaxAmount
    {
        public TaxAmount()
        {
        }

        public TaxAmount(Tax tax, decimal value)
        {
            Tax = tax;
            Value = value;
        }

        public Tax Tax { get; set; }

        public decimal Value { get; set; }
    }
}
