// Stand-in for FastReport's BarcodeObject: a barcode field of a report.
namespace FastReport.Barcode
{
    public class BarcodeObject : ReportComponentBase
    {
        public BarcodeBase Barcode { get; set; }

        public string Text { get; set; }

        public bool AutoSize { get; set; } = true;

        public bool AllowExpressions { get; set; }

        public bool ShowText { get; set; } = true;
    }
}
