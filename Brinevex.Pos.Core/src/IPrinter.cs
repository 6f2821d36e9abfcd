using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Settings are assigned before BeginJob. Calls made between BeginJob and EndJob form one job.
    /// </summary>
    public interface IPrinter
    {
        PosPrinterSettings Settings { get; set; }

        /// <summary>
        /// Call this before starting to print with this instance.
        /// </summary>
        void BeginJob();

        /// <summary>
        /// Call this when finished processing a group of print methods
        /// </summary>
        void EndJob();

        /// <summary>
        /// Print a line with the default alignmenent (left) 
        /// </summary>
        /// <param name="text"></param>
        void PrintLine(string text);

        /// <summary>
        /// Print a line with sepecified alignment.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="alignment"></param>
        void PrintLine(string text, PrintLineAlignment alignment);

        /// <summary>
        /// Print a line with specified alignment and formatting. 
        /// If printer does not support formatting, formatattion parameters are ignored.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="alignment"></param>
        void PrintLine(string text, PrintLineAlignment alignment, PrintLineFormat formatting);

        /// <summary>
        /// Print a line with the default alignmenent (left) and specified formatting. 
        /// If printer does not support formatting, formatattion parameters are ignored.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="formatting"></param>
        void PrintLine(string text, PrintLineFormat formatting);


        /// <summary>
        /// Print new line.
        /// </summary>
        /// <param name="text"></param>
        void Print(string text);

        /// <summary>
        /// PrintBitmap takes no image, so the bitmap to print must come from the printer's own
        /// state or its Settings.
        /// </summary>
        void PrintBitmap();

        /// <summary>
        /// Prints barcode and, optionally, the underlying text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="printText">Determines if the underlying text should be printed under barcode.</param>
        void PrintBarcode(string text, bool printText = true);

        /// <summary>
        /// Prints a QRCode with specified size.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="size">QRCode size in mm.</param>
        void PrintQRCode(string text, int size);
    }
}
