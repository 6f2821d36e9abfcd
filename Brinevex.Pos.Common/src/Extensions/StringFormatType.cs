/*
 * Lists the format kinds that StringFormatExtension maps to patterns; Default and Boolean have no
 * case there and map to an empty string.
 */
namespace Brinevex.Pos.Common.Extensions
{
    /// <summary>
    /// Format types supported by <see cref="StringFormatExtension"/>.
    /// </summary>
    public enum StringFormatType
    {
        Default = 0,
        Date = 1,
        LongDate = 2,
        DateTime = 3,
        DateTimeShort = 4,
        Time = 5,
        Percent = 6,
        StripZeros = 7,
        Frames = 8,
        Integer = 9,
        Money = 10,
        Currency = 11,
        Quantity = 12,
        Boolean = 13
    }
}
