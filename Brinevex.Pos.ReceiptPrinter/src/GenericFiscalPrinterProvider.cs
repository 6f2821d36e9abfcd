/*
 * Offers the printer selection under the ReceiptPrinter key, the same key OpenCashDrawer uses to
 * find the printer, with translated names.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Print;
using Brinevex.Pos.Print.Providers;

namespace Brinevex.Pos.ReceiptPrinter
{
  public class GenericFiscalPrinterProvider : PrinterSelectionProviderBase
  {
    public override int DisplayIndex => -1;

    public override string DisplayName => TranslationService.GetTranslation("ReceiptPrinter");

    public override string Key => "ReceiptPrinter";

    public override string OperationName => TranslationService.GetTranslation("ReceiptPrinter.PrintReceipt");
  }
}
