/*
 * ESC/POS text printer that writes raw command strings to a spooler printer through
 * RawPrinterHelper. A job is opened once with a RAW document and page, written to any number of
 * times, and closed; isOpen and the printer handle are shared by every method. BeginJob and EndJob
 * frame a job; Print, Execute, PrintBarcode and PrintQRCode open and close their own job when none
 * is open, while PrintLine only opens one and leaves it for EndJob. Text passes through an
 * optional character set conversion and gets code table and character set commands put in front of
 * it.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Helpers;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brinevex.Pos.Print
{
    public class GenericTextPrinter : IPrinter
    {
        private PosPrinterSettings _settings;
        /// <summary>
        /// Spooler handle, valid only between OpenPrinter and ClosePrinter.
        /// </summary>
        private IntPtr lhPrinter;
        /// <summary>
        /// Receives the count reported by the most recent write.
        /// </summary>
        private Int32 pcWritten;
        /// <summary>
        /// True between OpenPrinter and ClosePrinter; decides whether calls reuse the current job
        /// or start one.
        /// </summary>
        private bool isOpen;

        private const string ESC = "\x1b";
        private const string GS = "\x1d";
        private const string RESET_COMMAND = ESC + "@";
        private const string CUT_PAPER_COMMAND = ESC + "i";
        /// <summary>
        /// ESC a with 1 or 0 turns centered justification on or off.
        /// </summary>
        private const string CENTER_ON = ESC + "a" + "\x001";
        private const string CENTER_OFF = ESC + "a" + "\x000";
        private const string PRINT_NV_IMAGE_COMMAND = "\x1cp" + "\x001" + "\x000";

        /// <summary>
        /// ESC R and ESC t are each followed by one byte that selects the character set or code
        /// table.
        /// </summary>
        private const string INTERNATIONAL_CHARSET_COMMAND = ESC + "R";
        private const string CODE_TABLE_COMMAND = ESC + "t";

        private const string GS_K_COMMAND = GS + "(k";

        public GenericTextPrinter()
        {
        }

        public GenericTextPrinter(PosPrinterSettings settings) : this()
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Falls back to PosPrinterSettings.Default when no settings are assigned, so the getter
        /// never returns null.
        /// </summary>
        public PosPrinterSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = PosPrinterSettings.Default;
                }

                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// Does nothing when a job is already open. The RAW data type makes the spooler hand the
        /// bytes to the device without rendering them.
        /// </summary>
        private void OpenPrinter()
        {
            if (!isOpen)
            {
                pcWritten = 0;
                lhPrinter = IntPtr.Zero;

                DOCINFO documentInformation = new DOCINFO()
                {
                    pDocName = "Print document",
                    pDataType = "RAW",
                };

                RawPrinterHelper.OpenPrinter(this.Settings.PrinterName, ref lhPrinter, 0);
                RawPrinterHelper.StartDocPrinter(lhPrinter, 1, ref documentInformation);
                RawPrinterHelper.StartPagePrinter(lhPrinter);

                isOpen = true;
            }
        }

        /// <summary>
        /// Ends the page and document and releases the handle, in the reverse order of OpenPrinter.
        /// </summary>
        private void ClosePrinter()
        {
            RawPrinterHelper.EndPagePrinter(lhPrinter);
            RawPrinterHelper.EndDocPrinter(lhPrinter);
            RawPrinterHelper.ClosePrinter(lhPrinter);

            isOpen = false;
        }

        private void SendToPrinter(string command)
        {
            RawPrinterHelper.WritePrinter(lhPrinter, command, command.Length, out pcWritten);
        }

        /// <summary>
        /// Returns the text untouched when neither option is on. Otherwise the text is converted
        /// when a character set is used and a converter exists, then prefixed by the code table
        /// command, then the character set command. For example, code page 16 with no character set
        /// gives ESC t, char 16, then the text.
        /// </summary>
        private string GetTextWithCodePageAndCharacterSet(string text)
        {
            if (!this.Settings.IsUsingInternationalCharacterSet && !this.Settings.IsUsingCustomCodePage)
            {
                return text;
            }

            if (this.Settings.IsUsingInternationalCharacterSet)
            {
                var converter = CharacterSetConverterFactory.GetConverter(this.Settings.CharacterSet);

                if (converter != null)
                {
                    text = converter.Convert(text);
                }
            }

            return string.Format("{0}{1}{2}",
                this.Settings.IsUsingCustomCodePage ? string.Format("{0}{1}", CODE_TABLE_COMMAND, (char)this.Settings.CodePage) : string.Empty,
                this.Settings.IsUsingInternationalCharacterSet ? string.Format("{0}{1}", INTERNATIONAL_CHARSET_COMMAND, (char)this.Settings.CharacterSet) : string.Empty,
                text);
        }

        /// <summary>
        /// Fails before opening anything when no printer name is set, then resets the printer so
        /// the job starts from default modes.
        /// </summary>
        public void BeginJob()
        {
            if (string.IsNullOrEmpty(this.Settings.PrinterName))
            {
                throw new ArgumentException("Printer name is not specified.");
            }

            OpenPrinter();

            SendToPrinter(RESET_COMMAND);
        }

        /// <summary>
        /// Resets, feeds FeedLines + 1 newlines (FeedLines 3 gives 4), optionally cuts, then
        /// closes. Does nothing when no job is open.
        /// </summary>
        public void EndJob()
        {
            if (isOpen)
            {
                SendToPrinter(RESET_COMMAND);

                // Feed some lines to cut
                SendToPrinter(new string('\n', this.Settings.FeedLines + 1));

                if (this.Settings.CutPaper)
                {
                    SendToPrinter(CUT_PAPER_COMMAND);
                }
            }

            if (!isOpen)
            {
                return;
            }

            ClosePrinter();
        }

        /// <summary>
        /// Called outside a job, this opens one and closes it again, so the write is a complete
        /// print job; inside BeginJob and EndJob it only writes.
        /// </summary>
        public void Print(string text)
        {
            var wasOpen = isOpen;

            if (!isOpen)
            {
                BeginJob();
            }

            string textCommand = RESET_COMMAND;
            textCommand += GetTextWithCodePageAndCharacterSet(text);

            SendToPrinter(textCommand);

            if (!wasOpen)
            {
                EndJob();
            }
        }

        public void PrintLine(string text)
        {
            PrintLine(text, PrintLineAlignment.Left);
        }

        public void PrintLine(string text, PrintLineAlignment alignment)
        {
            PrintLine(text, alignment, PrintLineFormat.Normal);
        }

        public void PrintLine(string text, PrintLineFormat formatting)
        {
            PrintLine(text, PrintLineAlignment.Left, formatting);
        }

        /// <summary>
        /// Opens a job if needed but never closes it, so a run of lines stays in one job until
        /// EndJob. Each line resets the printer, sets alignment, sends ESC ! with the format value
        /// as one byte, then the converted text and a newline.
        /// </summary>
        public void PrintLine(string text, PrintLineAlignment alignment, PrintLineFormat formatting)
        {
            if (!isOpen)
            {
                BeginJob();
            }

            string displayCommand = RESET_COMMAND;

            displayCommand += alignment == PrintLineAlignment.Center ? CENTER_ON : CENTER_OFF;
            displayCommand += ESC + '!' + Convert.ToString((char)formatting);

            SendToPrinter(string.Format("{0}{1}\n", displayCommand, GetTextWithCodePageAndCharacterSet(text)));
        }

        /// <summary>
        /// Writes directly without opening the printer, so it needs a job opened by BeginJob or
        /// PrintLine.
        /// </summary>
        public void PrintBitmap()
        {
            string displayCommand = RESET_COMMAND;

            displayCommand += CENTER_ON;
            displayCommand += PRINT_NV_IMAGE_COMMAND + RESET_COMMAND;

            SendToPrinter(displayCommand);
        }

        public override string ToString()
        {
            return this.Settings.PrinterName ?? base.ToString();
        }

        /// <summary>
        /// Turns every run of digits into one character with that code, dropping all other
        /// characters; "65,66" becomes "AB". A digit run too large for int makes int.Parse throw.
        /// Input with no digits sends nothing.
        /// </summary>
        public void Execute(string command)
        {
            string final = string.Join(string.Empty, Regex.Split(command, @"\D+").Where(x => !String.IsNullOrEmpty(x)).Select(c => Convert.ToString((char)int.Parse(c))));


            if (final.Length > 0)
            {
                var wasOpen = isOpen;

                if (!isOpen)
                {
                    // Opens the printer directly, skipping the printer name check in BeginJob.
                    OpenPrinter();
                }

                SendToPrinter(RESET_COMMAND);

                RawPrinterHelper.WritePrinter(lhPrinter, final, final.Length, out pcWritten);

                if (!wasOpen)
                {
                    ClosePrinter();
                }
            }
        }

        /// <summary>
        /// The whole command string goes through Print, so it is preceded by a reset and any code
        /// page and character set prefix, and it gets its own job when none is open.
        /// </summary>
        public void PrintBarcode(string text, bool printText = true)
        {
            // set center allignment
            string displayCommand = CENTER_ON;

            // set barcode height
            displayCommand += GS + "h" + Convert.ToChar(80);

            //set barcode width
            displayCommand += GS + "w" + Convert.ToChar(1);

            //set font
            displayCommand += GS + "f" + Convert.ToChar(0);

            //set text position
            displayCommand += GS + "H" + Convert.ToChar(printText ? 2 : 0);

            //specify barcode type and length 
            displayCommand += GS + "k" + Convert.ToChar(69) + Convert.ToChar(text.Length);

            //barcode text
            displayCommand += text;

            //eject paper
            displayCommand += GS + "d" + Convert.ToChar(3) + Environment.NewLine;

            // set nornmal allignment
            displayCommand += GS + "@";

            // print commands
            Print(displayCommand);
        }

        /// <summary>
        /// The store command length covers the text plus its three leading parameter bytes and is
        /// split into low and high bytes: 300 characters give 303, so pL is 47 and pH is 1.
        /// </summary>
        public void PrintQRCode(string text, int size)
        {
            // The module size is sent as a single character taken from the int value.
            var cSize = Convert.ToChar(size);
            var zLength = text.Length + 3;
            var pL = Convert.ToChar(zLength % 256);
            var pH = Convert.ToChar(zLength / 256);

            var commands = CENTER_ON;

            // QR Code: Select the model 
            commands += GS_K_COMMAND + Convert.ToChar(4) + Convert.ToChar(0) + Convert.ToChar(49) + Convert.ToChar(65) + Convert.ToChar(50) + Convert.ToChar(0);

            // QR Code: Set the size of module 
            commands += GS_K_COMMAND + Convert.ToChar(3) + Convert.ToChar(0) + Convert.ToChar(49) + Convert.ToChar(67) + cSize.ToString();

            // QR Code: Select the error correction level 
            commands += GS_K_COMMAND + Convert.ToChar(3) + Convert.ToChar(0) + Convert.ToChar(49) + Convert.ToChar(69) + Convert.ToChar(48);

            // QR Code: Store the data in the symbol storage area 
            commands += GS_K_COMMAND + pL.ToString() + pH.ToString() + Convert.ToChar(49) + Convert.ToChar(80) + Convert.ToChar(48) + text;

            // QR Code: Print the symbol data in the symbol storage 
            commands += GS_K_COMMAND + Convert.ToChar(3) + Convert.ToChar(0) + Convert.ToChar(49) + Convert.ToChar(81) + Convert.ToChar(48);

            Print(commands);
        }
    }
}
