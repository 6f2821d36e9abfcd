/*
 * Builds receipt text sized to the printer's paper width in characters: a full-width row of one
 * character, text left-padded to look centered, and text wrapped to that width.
 */
using Brinevex.Common.Helpers;
using Brinevex.Pos.Core;
using System;
using System.Linq;

namespace Brinevex.Pos.Print.Common
{
    public static class IPrinterExtension
    {
        public static string Separator(this IPrinter printer, char separator)
        {
            return new string(separator, printer.Settings.PaperWidth);
        }

        public static string CenteredText(this IPrinter printer, string str)
        {
            var length = str.Length;
            if (length >= printer.Settings.PaperWidth)
            {
                return str;
            }
            // Only the left side is padded and odd gaps round down, so width 32 and a 5-character
            // string give 13 spaces.
            var firstHalf = (printer.Settings.PaperWidth - length) / 2;
            return String.Format("{0}{1}", new string(' ', firstHalf), str);
        }

        public static string WrapText(this IPrinter printer, string str)
        {
            return String.Join(Environment.NewLine, str.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Select(x => x.Wrap(printer.Settings.PaperWidth)));
        }
    }
}
