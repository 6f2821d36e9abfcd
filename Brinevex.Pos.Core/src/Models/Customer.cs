using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A customer or a supplier, or both.
    /// </summary>
    public class Customer : LegalEntity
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

        public string Code { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsCustomer { get; set; } = true;

        public bool IsSupplier { get; set; }

        public bool IsTaxExempt { get; set; }

        /// <summary>
        /// Days until an unpaid document falls due; zero or less uses the application default.
        /// </summary>
        public int DueDatePeriod { get; set; }

        public DateTime? DateCreated { get; set; }

        public DateTime? DateUpdated { get; set; }

        public List<CustomerDiscount> Discounts { get; set; }

        public List<string> LoyaltyCards { get; set; }
    }
}
