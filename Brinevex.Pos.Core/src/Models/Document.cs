using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A stored document, such as a receipt, an invoice or a stock document. Total is the stored
    /// total after all discounts and taxes.
    /// </summary>
    public class Document : ITaxable
    {
        public object Id { get; set; }

        /// <summary>
        /// Same value as Id.
        /// </summary>
        public object Uid
        {
            get => Id;
            set => Id = value;
        }

        public string Number { get; set; }

        public DocumentType DocumentType { get; set; }

        public string OrderNumber { get; set; }

        public string ReferenceDocumentNumber { get; set; }

        public User User { get; set; }

        public Customer Customer { get; set; }

        public CashRegister CashRegister { get; set; }

        public Warehouse Warehouse { get; set; }

        public DateTime Date { get; set; }

        public DateTime StockDate { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        public decimal Total { get; set; }

        public decimal TotalBeforeTax => Total - TaxHandlerResolver.GetInstance().GetSummary(this, Items).TotalTax;

        public Discount Discount { get; set; } = new Discount();

        public string DiscountText => Discount?.IsSet() == true ? Discount.ToString() : string.Empty;

        public PaidStatus PaidStatus { get; set; }

        public bool IsPaid => PaidStatus == PaidStatus.Paid;

        /// <summary>
        /// Names of the payment types, as listed with the stored document.
        /// </summary>
        public string PaymentTypesNames { get; set; }

        public string Note { get; set; }

        public string InternalNote { get; set; }

        public bool IsCopy { get; set; }

        /// <summary>
        /// An imported document keeps its own number when it has one.
        /// </summary>
        public bool IsImported { get; set; }

        public bool IsInventoryCount => DocumentType?.EditorType == EditorType.Inventory;

        public bool IsLossAndDamage => DocumentType?.EditorType == EditorType.LossAndDamage;

        public List<DocumentItem> Items { get; set; } = new List<DocumentItem>();

        public List<Payment> Payments { get; set; } = new List<Payment>();

        /// <summary>
        /// A shallow copy shares items, payments and discount with this document; a deep copy
        /// clones them.
        /// </summary>
        public object Clone(bool deep)
        {
            var clone = (Document)MemberwiseClone();

            if (deep)
            {
                clone.Discount = (Discount)Discount.Clone();
                clone.Items = Items.Select(x => (DocumentItem)x.Clone()).ToList();
                clone.Payments = Payments.Select(x => (Payment)x.Clone()).ToList();
            }

            return clone;
        }
    }
}
