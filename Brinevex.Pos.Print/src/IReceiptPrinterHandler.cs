using System.Collections.Generic;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;

namespace Brinevex.Pos.Print
{
    public interface IReceiptPrinterHandler : IPrinterHandler
    {
        /// <summary>
        /// Printes receipt.
        /// </summary>
        /// <param name="document">Document to print.</param>
        /// <param name="printer">Printer.</param>
        void PrintReceipt(Document document, IPrinter printer);

        /// <summary>
        /// Prints a sold items report under the given report number.
        /// </summary>
        void PrintItemsReport(List<SoldItem> items, int reportNumber, IPrinter printer);

        /// <summary>
        /// Prints report (X or Z).
        /// </summary>
        /// <param name="reportType">X or Z report type.</param>
        /// <param name="printer">Printer.</param>
        void PrintXZReport(FiscalReports reportType, IPrinter printer);

        /// <summary>
        /// Printes test page.
        /// </summary>
        /// <param name="document">Document to print.</param>
        /// <param name="printer">Printer.</param>
        void PrintTestPage(Document document, IPrinter printer);

        /// <summary>
        /// Prints Z report.
        /// </summary>
        /// <param name="report">Report to print.</param>
        /// <param name="printer">Printer.</param>
        void PrintZReport(ZReport report, IPrinter printer);

        /// <summary>
        /// Prints the receipt for a credit payment.
        /// </summary>
        void PrintCreditPaymentReceipt(CreditPaymentSummary paymentSummary, IPrinter printer);

        /// <summary>
        /// Gets a rank of the receipt printer handler. High rank has priority.
        /// </summary>
        int Rank { get; }
    }
}
