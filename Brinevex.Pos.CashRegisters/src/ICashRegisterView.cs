namespace Brinevex.Pos.CashRegisters
{
    using Brinevex.Pos.Core;
    using Brinevex.Pos.Core.Models;
    using System;

    /// <summary>
    /// Editor view for one register, resolved from the container by the management screen.
    /// </summary>
    public interface ICashRegisterView
    {
        /// <summary>
        /// Occurs when the cash register is saved or editing is canceled.
        /// </summary>
        event EventHandler<CashRegisterChangedEventArgs> CashRegisterChanged;

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>
        /// The edit mode.
        /// </value>
        EditMode EditMode { get; set; }

        /// <summary>
        /// Gets or sets the cash register.
        /// </summary>
        /// <value>
        /// The cash register.
        /// </value>
        CashRegister CashRegister { get; set; }
    }
}
