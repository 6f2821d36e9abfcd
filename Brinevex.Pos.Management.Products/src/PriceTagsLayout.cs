/*
 * Describes the page and label geometry and the content switches used to print price tags, with
 * defaults for a two-column grid.
 */
namespace Brinevex.Pos.Management.Products
{
    public class PriceTagsLayout
    {
        public float PageWidth { get; set; } = 210f;

        public float PageHeight { get; set; } = 297f;

        public float TopMargin { get; set; }

        public float LeftMargin { get; set; }

        public float BottomMargin { get; set; }

        public float RightMargin { get; set; }

        public float LabelWidth { get; set; } = 105f;

        public float LabelHeight { get; set; } = 148.5f;

        public float RowSpacing { get; set; }

        public float ColumnSpacing { get; set; }

        public bool PrintBorders { get; set; } = true;

        public bool PrintProductName { get; set; } = true;

        public bool PrintPrice { get; set; } = true;

        /// <summary>
        /// Two columns of LabelWidth 105 equal PageWidth 210, and two rows of LabelHeight 148.5
        /// equal PageHeight 297, so with zero margins and spacing the default labels fill the page
        /// exactly.
        /// </summary>
        public int NumberOfColumns { get; set; } = 2;

        public string BarcodeType { get; set; } = "EAN13";

        public bool PrintProductCode { get; set; } = true;

        public bool PrintBarcode { get; set; } = true;

        public float BarcodeHeight { get; set; } = 20;

        public float ProductNameFontSize { get; set; } = 10f;

        public float PriceFontSize { get; set; } = 16f;

        public bool PrintOnRollPaper { get; set; }
    }
}
