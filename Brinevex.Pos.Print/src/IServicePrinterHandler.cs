/*
 * Printing operations for estimates, kitchen tickets and cash-out reports;
 * ServiceTemplatePrinterHandlerBase implements them by filling a FastReport template for each.
 */
using System.Collections.Generic;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print
{
    public interface IServicePrinterHandler : IPrinterHandler
    {
        void PrintEstimate(Order order, IPrinter printer);
        void PrintKitchenTicket(IEnumerable<OrderItem> items, IPrinter printer);
        void PrintCashOutReport(ShiftReport report, CashRegister cashRegister, IPrinter printer);
    }
}
