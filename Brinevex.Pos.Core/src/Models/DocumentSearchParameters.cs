using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Criteria for a document search; a criterion left null (PaidStatus None) does not filter.
    /// </summary>
    public class DocumentSearchParameters
    {
        public User User { get; set; }

        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }

        public CashRegister CashRegister { get; set; }

        public Customer Customer { get; set; }

        public Product Product { get; set; }

        public DocumentType DocumentType { get; set; }

        public DocumentCategory DocumentCategory { get; set; }

        public string DocumentNumber { get; set; }

        public string ReferenceDocumentNumber { get; set; }

        public PaidStatus PaidStatus { get; set; }
    }
}
