/*
 * Declares document receipt printing, Z report printing, X/Z report file output and printer
 * settings.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Facade.Services
{
    public interface IPrintInvoiceCapable
    {
        PosPrinterSettings GetPrinterSettings();
        void PrintReceipt(Document document);
        void PrintZReport(ZReport report);
        /// <summary>
        /// Both overloads default their second argument, so a call with only the path matches both;
        /// pass the second argument explicitly.
        /// </summary>
        void SaveXZReport(string filePath, int? number = null);
        void SaveXZReport(string filePath, ZReport zReport = null);
        bool ShouldValidateFiscalItems { get; }
    }
}
