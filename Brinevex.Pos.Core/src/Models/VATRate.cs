namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A VAT rate. Rate is a fraction, e.g. 0.2, and Percent the same rate as 20.
    /// </summary>
    public class VATRate
    {
        public object Uid { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public decimal Rate { get; set; }

        public decimal Percent => Rate * 100;
    }
}
