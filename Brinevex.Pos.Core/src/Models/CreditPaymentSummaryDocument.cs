using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A document covered by a credit payment: Balance is what remains due after PaidAmount, and
    /// PreviousBalance what was due before it.
    /// </summary>
    public class CreditPaymentSummaryDocument
    {
        public object Id { get; set; }

        public string Number { get; set; }

        public DateTime Date { get; set; }

        public decimal Total { get; set; }

        public decimal PaidAmount { get; set; }

        public decimal PreviousBalance { get; set; }

        public decimal Balance { get; set; }
    }
}
