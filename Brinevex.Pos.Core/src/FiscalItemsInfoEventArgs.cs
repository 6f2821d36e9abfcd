using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Raised when a fiscal printer has reported on its programmed items.
    /// </summary>
    public class FiscalItemsInfoEventArgs : EventArgs
    {
    }
}
