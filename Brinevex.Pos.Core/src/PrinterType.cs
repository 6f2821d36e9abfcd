/*
 * Printer kinds; WindowsPrinter is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum PrinterType
    {
        WindowsPrinter = 0,
        GenericTextOnly
    }
}
