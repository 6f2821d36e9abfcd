using System;

namespace Brinevex.Pos.Core.Exceptions
{
    /// <summary>
    /// Exception for an invalid requested amount.
    /// </summary>
    public class InvalidAmountException : Exception
    {
        /// <summary>
        /// Gets or sets requested amount.
        /// </summary>
        public decimal RequestedAmount { get; set; }

        /// <summary>
        /// Gets or sets current available amount.
        /// </summary>
        public decimal AvailableAmount { get; set; }

        /// <summary>
        /// Returns only the amounts, without type, Message or stack trace, e.g. Requested 50 but
        /// available was 20.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Invalid amount. Requested {0} but available was {1}", this.RequestedAmount, this.AvailableAmount);
        }
    }
}
