/*
 * Groups a payment and a customer with a list of summary documents. The list starts empty, and
 * HasDocuments is false for a null or empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    public class CreditPaymentSummary
    {
        public Payment Payment { get; set; }

        public Customer Customer { get; set; }
        public List<CreditPaymentSummaryDocument> Documents { get; set; } = new List<CreditPaymentSummaryDocument>();
        public bool HasDocuments => this.Documents?.Any() == true;
    }
}
