using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.CashRegisters
{
    /// <summary>
    /// Event arguments for changeds cash registers
    /// </summary>
    public class CashRegisterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CashRegisterChangedEventArgs"/> class.
        /// </summary>
        /// <param name="cashRegister">The cash register.</param>
        public CashRegisterChangedEventArgs(CashRegister cashRegister)
        {
            // The register is fixed at construction; edit mode and cancel are set afterwards by
            // the sender.
            this.CashRegister = cashRegister;
        }

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>
        /// The edit mode.
        /// </value>
        public EditMode EditMode { get; set; }

        /// <summary>
        /// Gets the cash register.
        /// </summary>
        /// <value>
        /// The cash register.
        /// </value>
        public CashRegister CashRegister { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is canceled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is canceled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCanceled { get; set; }
    }
}
