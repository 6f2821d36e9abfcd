using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Outcome of a fiscal printer command; it has errors when it carries error messages.
    /// </summary>
    public class FiscalPrinterStatusEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public List<string> ErrorMessages { get; set; }

        public bool HasErrors => ErrorMessages?.Any() == true;
    }
}
