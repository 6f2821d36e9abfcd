namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Settings of a POS printer. PaperWidth counts characters per line for text printers; the
    /// margins are used by page printers.
    /// </summary>
    public class PosPrinterSettings
    {
        /// <summary>
        /// New settings for one copy on 42-character paper, without code page or character set.
        /// Each call gives its own instance.
        /// </summary>
        public static PosPrinterSettings Default => new PosPrinterSettings
        {
            PaperWidth = 42,
            NumberOfCopies = 1,
            FontSizePercent = 100
        };

        public object Id { get; set; }

        public string PrinterName { get; set; }

        public PosPrinterType PrinterType { get; set; }

        public bool IsEscPosPrinter => PrinterType == PosPrinterType.EscPos;

        public int PaperWidth { get; set; }

        public string Header { get; set; }

        public PrintLineAlignment HeaderAlignment { get; set; }

        public string Footer { get; set; }

        public PrintLineAlignment FooterAlignment { get; set; }

        public int FeedLines { get; set; }

        public bool CutPaper { get; set; }

        public bool PrintBitmap { get; set; }

        public bool PrintBarcode { get; set; }

        public bool OpenCashDrawer { get; set; }

        public string CashDrawerCommand { get; set; }

        public bool IsFormattingEnabled { get; set; }

        public int NumberOfCopies { get; set; }

        public CodePage CodePage { get; set; } = CodePage.NONE;

        public bool IsUsingCustomCodePage => CodePage != CodePage.NONE;

        public InternationalCharacterSet CharacterSet { get; set; } = InternationalCharacterSet.None;

        public bool IsUsingInternationalCharacterSet => CharacterSet != InternationalCharacterSet.None;

        public float LeftMargin { get; set; }

        public float TopMargin { get; set; }

        public float RightMargin { get; set; }

        public float BottomMargin { get; set; }

        public string FontName { get; set; }

        public float FontSizePercent { get; set; }
    }
}
