/*
 * Describes a way of paying through flags that other code reads to decide how a payment of this
 * type behaves. Names and ids come from the constructors, and ToString shows the name in lists.
 */
using System;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A way of paying. MarkAsPaid tells whether a payment of this type settles the document or
    /// leaves it due.
    /// </summary>
    public class PaymentType : ICloneable
    {
        public PaymentType()
        {
        }

        public PaymentType(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Chains to the name constructor, so Name is set first and then Id.
        /// </summary>
        public PaymentType(object id, string name) : this(name)
        {
            Id = id;
        }

        public object Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public int Ordinal { get; set; }

        /// <summary>
        /// IsEnabled and MarkAsPaid start true; every other flag starts false unless set.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool IsCustomerRequired { get; set; }

        public bool IsFiscal { get; set; }

        public bool IsSlipRequired { get; set; }

        public bool IsChangeAllowed { get; set; }

        public bool IsQuickPayment { get; set; }

        public bool OpenCashDrawer { get; set; }

        public bool MarkAsPaid { get; set; } = true;

        public string ShortcutKey { get; set; }

        /// <summary>
        /// Shallow copy: the Id object is shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Falls back to the class's full type name when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }
}
