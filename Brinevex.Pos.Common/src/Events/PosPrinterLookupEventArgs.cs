using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when printer lookup is required.
    /// </summary>
    public class PosPrinterLookupEventArgs
    {
        /// <summary>
        /// The name is fixed for the lookup; handlers report back through IsHandled and Printer.
        /// </summary>
        public PosPrinterLookupEventArgs(string printerName)
        {
            PrinterName = printerName;
        }

        /// <summary>
        /// If printer is found and initialized, set this to <c>true</c>. This prevents StarIO and EscPos printers from being initialized.
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        /// Initialized printer to assign to this event args. This is required if <see cref="IsHandled" /> is <c>true</c>.
        /// </summary>
        public IPrinter Printer { get; set; }

        /// <summary>
        /// Printer name to lookup.
        /// </summary>
        public string PrinterName { get; private set; }
    }
}
