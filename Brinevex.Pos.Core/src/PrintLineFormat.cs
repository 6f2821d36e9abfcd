/*
 * Formatting bits that can be combined; Large is DoubleHeight | DoubleWidth, 0x30, and Normal
 * equals None.
 */
namespace Brinevex.Pos.Core
{
    public enum PrintLineFormat
    {
        None = 0x00,
        AlternateFont = 0x01,
        Bold = 0x08,
        DoubleHeight = 0x10,
        DoubleWidth = 0x20,
        Underline = 0x80,
        Normal = None,
        Large = DoubleHeight | DoubleWidth
    }
}
