/*
 * Record of one Z report: its register, sequence number, first and last document ids, creating
 * user and creation time.
 */
using System;

namespace Brinevex.Pos.Core.Models
{
    public class ZReport
    {
        public object Id { get; set; }

        public CashRegister CashRegister { get; set; }

        public int Number { get; set; }

        public object FromDocumentId { get; set; }

        public object ToDocumentId { get; set; }

        public User User { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
