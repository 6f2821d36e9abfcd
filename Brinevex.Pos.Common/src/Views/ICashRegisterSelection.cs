using Brinevex.Pos.Common.Events;
using System;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents a cash register movement user interface.
    /// </summary>
    public interface ICashRegisterSelection : IModalDialog
    {
        /// <summary>
        /// Occurs when cash register is selected.
        /// </summary>
        event EventHandler<CashRegisterEventArgs> Selected;
    }
}
