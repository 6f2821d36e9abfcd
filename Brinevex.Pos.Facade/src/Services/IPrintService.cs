using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using FastReport;
using Report = FastReport.Report;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Prints and exports receipts, invoices and reports through FastReport.
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// Print kitchen ticket for selected order items.
        /// </summary>
        /// <param name="items">Order items.</param>
        void PrintKitchenTicket(IEnumerable<OrderItem> items);

        /// <summary>
        /// Shows preview of estimate.
        /// </summary>
        /// <param name="order">Order</param>
        void PrintEstimate(Order order);

        /// <summary>
        /// Prints user shift report.
        /// </summary>
        void PrintShiftReport(ShiftReport report);

        /// <summary>
        /// Prints closing day report.
        /// </summary>
        void PrintClosingDayReport(IEnumerable<ShiftReport> reports);

        /// <summary>
        /// Prints cash receipt for specified document.
        /// </summary>
        void PrintCashReceipt(Document document);

        /// <summary>
        /// Print current document.
        /// </summary>
        void PrintInvoice(Document document);

        /// <summary>
        /// Print current document.
        /// </summary>
        void PrintInvoice(Document document, PosPrinterSettings settings);

        /// <summary>
        /// Save current document to file.
        /// </summary>
        bool SaveInvoice(Document document, string fileName);

        /// <summary>
        /// Prints a payload with the report chosen by the implementation.
        /// </summary>
        void Print(PrintPayload payload);
        /// <summary>
        /// Prints a payload with a caller-supplied FastReport report.
        /// </summary>
        void Print(PrintPayload payload, Report report);

        /// <summary>
        /// Exports a payload with the default report.
        /// </summary>
        void Export(PrintPayload payload);
        /// <summary>
        /// Exports a payload with the given FastReport report.
        /// </summary>
        void Export(PrintPayload payload, Report report);

        /// <summary>
        /// Print refund document
        /// </summary>
        void PrintRefund(Document document);

        /// <summary>
        /// Builds the print payload for a document.
        /// </summary>
        PrintPayload GetPayload(Document document);
        /// <summary>
        /// Builds a payload that targets a file name.
        /// </summary>
        PrintPayload GetPayload(Document document, string fileName);
        /// <summary>
        /// Finds the printer assigned to the named operation.
        /// </summary>
        IPrinter GetPrinter(string operation);
        /// <summary>
        /// Sends a test page to the given printer.
        /// </summary>
        void PrintTestPage(IPrinter printer);
        /// <summary>
        /// Prints a receipt for one credit payment.
        /// </summary>
        void PrintCreditPaymentReceipt(CreditPaymentSummary paymentSummary);
    }
}
