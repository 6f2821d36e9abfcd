/*
 * String helpers that size receipt text to the printer's PaperWidth, counted in characters: a
 * full-width separator, left padding that centers a line, and per-line word wrapping.
 */
using Brinevex.Common.Helpers;
using Brinevex.Pos.Core;
using System;
using System.Linq;

namespace Brinevex.Pos.Print
{
    public static class IPrinterExtension
    {
        /// <summary>
        /// The operation whose printer gets the kitchen items that no print station takes: the
        /// kitchen ticket printer.
        /// </summary>
        public const string StationDefaultPrinterId = "KitchenTicket";

        public static string Separator(this IPrinter printer, char separator)
        {
            // Repeats the character PaperWidth times; a width of 42 gives 42 characters.
            return new string(separator, printer.Settings.PaperWidth);
        }

        public static string CenteredText(this IPrinter printer, string str)
        {
            var length = str.Length;

            if (length >= printer.Settings.PaperWidth)
            {
                return str;
            }

            // Pads only on the left and rounds down: width 42 and "TOTAL" (5 characters) give 18
            // spaces. Text at or above the width is returned as it is.
            int padCharsTotal = (printer.Settings.PaperWidth - length) / 2;

            return string.Format("{0}{1}", new String(' ', padCharsTotal), str);
        }

        public static string WrapText(this IPrinter printer, string str)
        {
            // Splits on CRLF, CR or LF, wraps each line on its own and joins them with
            // Environment.NewLine, so existing breaks are kept.
            return string.Join(Environment.NewLine, str.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Select(x => StringHelper.Wrap(x, printer.Settings.PaperWidth)));
        }
    }
}
