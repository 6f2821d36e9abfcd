/*
 * One labelled chart value; ToString gives "Category: Value", so Drinks with 12 gives "Drinks:
 * 12".
 */
namespace Brinevex.Pos.Core.Models.Reporting
{
    public class ChartItem
    {
        public ChartItem()
        {

        }

        public ChartItem(string category, decimal value)
        {
            this.Category = category;
            this.Value = value;
        }

        public string Category { get; set; }
        public decimal Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Category, Value);
        }
    }
}
