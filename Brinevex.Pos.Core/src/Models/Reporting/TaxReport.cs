/*
 * Tax totals for a report; TotalBeforeTax is derived, so Total 110 and TotalTax 10 give 100.
 */
using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models.Reporting
{
    public class TaxReport
    {
        public decimal TotalBeforeTax => this.Total - this.TotalTax;

        public decimal Total { get; set; }

        public decimal TotalTax { get; set; }

        public List<TaxAmount> TaxAmounts { get; set; } = new List<TaxAmount>();
    }
}
