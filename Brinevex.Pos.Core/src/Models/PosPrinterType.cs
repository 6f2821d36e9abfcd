/*
 * Printer kinds; EscPos is zero and the default, the rest count up.
 */
namespace Brinevex.Pos.Core.Models
{
    public enum PosPrinterType
    {
        EscPos = 0,
        A4,
        POS58,
        POS58Rtl,
        POS80,
        POS80Rtl
    }
}
