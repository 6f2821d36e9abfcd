/*
 * Gathers Windows printer information and lays out receipt text. GetAvailablePrinters, IsA4Printer
 * and GetPrintersProperties read the installed printer list and WMI Win32_Printer data, the last
 * folding every printer's properties into one text table. The IPrinter extensions measure against
 * printer.Settings.PaperWidth as a count of characters: AddSpaces pads a label and a value to fill
 * a line, GetSeparator and PrintSeparator build a full-width rule, and Wrap breaks long text.
 * RawPrinterHelper only declares winspool spooler functions, and no helper here calls them.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using Brinevex.Common.Helpers;
using System.Runtime.InteropServices;

namespace Brinevex.Pos.Print.Helpers
{
    public static class PrintHelper
    {
        /// <summary>
        /// This is a lazy iterator: printer names are read from PrinterSettings.InstalledPrinters
        /// only when the result is enumerated, and again on each fresh enumeration.
        /// </summary>
        public static IEnumerable<string> GetAvailablePrinters()
        {
            foreach (var printer in PrinterSettings.InstalledPrinters)
            {
                yield return printer.ToString();
            }
        }

        /// <summary>
        /// Merges all printers into one dictionary keyed by property name, with each printer
        /// appending a tab and its value. With printers named A and B, the Name entry reads
        /// "\tA\tB", one tab-led slot per printer in WMI order.
        /// </summary>
        public static Dictionary<string, string> GetPrintersProperties()
        {
            var printerQuery = new ManagementObjectSearcher("SELECT * from Win32_Printer");

            var result = new Dictionary<string, string>();

            foreach (var printer in printerQuery.Get())
            {
                foreach (PropertyData pd in printer.Properties)
                {
                    if (String.IsNullOrEmpty(pd.Name))
                    {
                        continue;
                    }

                    // Creating an empty entry the first time a name appears lets every branch
                    // below append through result[pd.Name] without a missing-key exception.
                    if (!result.ContainsKey(pd.Name))
                        result.Add(pd.Name, String.Empty);

                    switch (pd.Name)
                    {
                        // String-array properties are joined with commas inside their slot; a null
                        // array adds only the tab.
                        case "PrinterPaperNames":
                        case "CapabilityDescriptions":
                            result[pd.Name] = String.Concat(result[pd.Name], "\t", string.Join(",", (string[])pd.Value ?? new string[0]));
                            break;
                        // These properties hold ushort arrays, written as decimal numbers, so [1,
                        // 9] becomes "\t1,9".
                        case "Capabilities":
                        case "PaperSizesSupported":
                        case "LanguagesSupported":
                            IEnumerable<string> values;
                            if (pd.Value != null)
                            {
                                values = ((ushort[])pd.Value).Select(val => val.ToString());
                            }
                            else
                            {
                                values = new string[0];
                            }
                            result[pd.Name] = String.Concat(result[pd.Name], "\t", string.Join(",", values));
                            break;
                        default:
                            // Other values go through String.Concat, which writes a null value as
                            // an empty string.
                            result[pd.Name] = String.Concat(result[pd.Name], "\t", pd.Value);
                            break;

                    }
                }
            }

            return result;
        }

        public static string AddSpaces(this IPrinter printer, string left, string right)
        {
            return AddSpaces(printer, left, right, false);
        }

        /// <summary>
        /// Pads between left and right so the line fills PaperWidth. For example, width 32 with
        /// "Tea" and "4.50" gives 25 spaces. If the texts are already too long, they are joined
        /// with no space and the line overflows.
        /// </summary>
        public static string AddSpaces(this IPrinter printer, string left, string right, bool wrap)
        {
            // Only left is required; a null right counts as length zero and prints nothing.
            if (left == null)
                throw new ArgumentNullException("left");

            int spaces;

            // Wrapping happens only on request and only when left minus right reaches the width,
            // and the padding is then measured against the last wrapped line only.
            if (wrap && left.Length - (right?.Length ?? 0) >= printer.Settings.PaperWidth)
            {
                // With width 32, a 40-character left and a 4-character right give 36, so left is
                // wrapped; a 34-character left gives 30 and takes the plain branch.
                left = StringHelper.Wrap(left, printer.Settings.PaperWidth);
                var lastIndexOf = left.LastIndexOf(Environment.NewLine) + Environment.NewLine.Length;
                // Padding fills only the last wrapped line: if that line holds 10 characters, 32 -
                // 10 - 4 leaves 18 spaces before right.
                spaces = printer.Settings.PaperWidth - left.Substring(lastIndexOf).Length - (right?.Length ?? 0);
            }
            else
            {
                spaces = printer.Settings.PaperWidth - (left?.Length ?? 0) - (right?.Length ?? 0);
            }

            // A count of zero or less adds no padding, so right follows left directly.
            return string.Format("{0}{1}{2}", left, spaces > 0 ? new string(' ', spaces) : string.Empty, right);
        }

        public static void PrintSeparator(this IPrinter printer, char separator = '-')
        {
            var separatorString = GetSeparator(printer, separator);
            printer.PrintLine(separatorString);
        }

        /// <summary>
        /// The result has one separator character per unit of PaperWidth, so a width of 32 gives 32
        /// dashes by default.
        /// </summary>
        public static string GetSeparator(this IPrinter printer, char separator = '-')
        {
            return new string(separator, printer.Settings.PaperWidth);
        }

        /// <summary>
        /// Uses the same width that AddSpaces wraps to when wrap is true.
        /// </summary>
        public static string Wrap(this IPrinter printer, string text)
        {
            return StringHelper.Wrap(text, printer.Settings.PaperWidth);
        }

        /// <summary>
        /// Gives a three-way answer. It returns true when the named printer lists an A4 paper name
        /// in any letter case, and false when it lists paper names but none is A4. It returns null
        /// when WMI finds no printer of that name or the printer reports no paper names.
        /// </summary>
        public static bool? IsA4Printer(string printerName)
        {
            // Escapes the name for the WQL string literal. Backslashes are doubled before quotes
            // are escaped, so the backslash added in front of each quote is not doubled again.
            var escapedName = printerName?.Replace("\\", "\\\\").Replace("'", "\\'");

            var printerQuery = new ManagementObjectSearcher(string.Format("SELECT * from Win32_Printer WHERE name='{0}'", escapedName));

            // Only the first matching printer is examined.
            var printer = printerQuery.Get().Cast<ManagementObject>().FirstOrDefault();

            if (printer != null)
            {
                var pageSizes = printer.Properties["PrinterPaperNames"];

                if(pageSizes != null && pageSizes.Value != null)
                {
                    return ((string[])pageSizes.Value).Any(x => x.Equals("A4", StringComparison.InvariantCultureIgnoreCase));
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Declares winspool spooler calls for raw output. Under the Win32 spooler contract, a job runs
    /// OpenPrinter, StartDocPrinter, StartPagePrinter, WritePrinter, EndPagePrinter, EndDocPrinter,
    /// then ClosePrinter on the same handle. WritePrinter marshals data as ANSI bytes, so buf is
    /// the byte count to send and pcWritten reports how many were written.
    /// </summary>
    public class RawPrinterHelper
    {
        /// <summary>
        /// On success phPrinter receives the handle that every later call takes; pDefault is passed
        /// as a plain integer in place of a pointer to defaults.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter(string pPrinterName, ref IntPtr phPrinter, int pDefault);

        // StartDocPrinter Win32 API
        [DllImport("winspool.drv", EntryPoint = "StartDocPrinter", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 Level, ref DOCINFO pDocInfo);

        // StartPagePrinter Win32 API
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        // WritePrinter Win32 API
        [DllImport("winspool.drv", EntryPoint = "WritePrinter", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, string data, Int32 buf, out Int32 pcWritten);

        // EndPagePrinter Win32 API
        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        // EndDocPrinter Win32 API
        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        // ClosePrinter Win32 API
        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
