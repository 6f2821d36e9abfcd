/*
 * Holds one payment: an amount paid by a payment type. Date and DateCreated each start at the
 * current time, so a new payment is dated when the object is made.
 */
using System;

namespace Brinevex.Pos.Core.Models
{
    public class Payment : ICloneable
    {
        public Payment()
        {
        }

        /// <summary>
        /// Leaves Id null, so the payment has no identity until one is assigned.
        /// </summary>
        public Payment(PaymentType paymentType, decimal amount)
        {
            PaymentType = paymentType;
            Amount = amount;
        }

        public object Id { get; set; }

        public PaymentType PaymentType { get; set; }

        public decimal Amount { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;

        public DateTime DateCreated { get; set; } = DateTime.Now;

        /// <summary>
        /// The copy shares the PaymentType.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
