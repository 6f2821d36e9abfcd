using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Cash put into or taken out of the drawer. Amount is stored positive; ActualAmount carries
    /// the sign, negative for cash out.
    /// </summary>
    public class StartingCashRecord
    {
        public object Id { get; set; }

        public User User { get; set; }

        public CashRegister CashRegister { get; set; }

        public decimal Amount { get; set; }

        public decimal ActualAmount => StartingCashType == StartingCashType.CashOut ? -Amount : Amount;

        public StartingCashType StartingCashType { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Number of the Z report that closed the day of this record; null while the day is open.
        /// </summary>
        public int? ZReportNumber { get; set; }

        public DateTime DateCreated { get; set; } = DateTime.Now;
    }
}
