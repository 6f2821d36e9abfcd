/*
 * Defines a composite event whose payload pairs a Document with an IPrinter, for subscribers to
 * receive both together.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print.Events
{
    public class GenericPrinterBeforePrintEvent : CompositeEvent<GenericPrinterPrintEventArgs>
    {
    }

    public class GenericPrinterPrintEventArgs
    {
        public Pos.Core.Models.Document Document { get; set; }
        public Pos.Core.IPrinter Printer { get; set; }
    }
}
