// Stand-in for FastReport's ReportPage: the paper settings and the bands of one page.
using System.Collections.Generic;

namespace FastReport
{
    public class ReportPage : ComponentBase
    {
        private BandBase reportTitle;
        private BandBase pageHeader;
        private BandBase columnHeader;
        private BandBase reportSummary;
        private BandBase columnFooter;
        private BandBase pageFooter;

        /// <summary>
        /// A new page here has paper size and margins of 0, unlike FastReport, where a new
        /// ReportPage is 210 by 297 mm with 10 mm margins.
        /// </summary>
        public ReportPage()
        {
            Bands = new ChildCollection<BandBase>(this);
        }

        public float PaperWidth { get; set; }

        public float PaperHeight { get; set; }

        public float LeftMargin { get; set; }

        public float TopMargin { get; set; }

        public float RightMargin { get; set; }

        public float BottomMargin { get; set; }

        public PageColumns Columns { get; } = new PageColumns();

        public bool PrintOnRollPaper { get; set; }

        public bool UnlimitedHeight { get; set; }

        public BandBase ReportTitle { get => reportTitle; set => reportTitle = Adopt(reportTitle, value); }

        public BandBase PageHeader { get => pageHeader; set => pageHeader = Adopt(pageHeader, value); }

        public BandBase ColumnHeader { get => columnHeader; set => columnHeader = Adopt(columnHeader, value); }

        public BandBase ReportSummary { get => reportSummary; set => reportSummary = Adopt(reportSummary, value); }

        public BandBase ColumnFooter { get => columnFooter; set => columnFooter = Adopt(columnFooter, value); }

        public BandBase PageFooter { get => pageFooter; set => pageFooter = Adopt(pageFooter, value); }

        /// <summary>
        /// The page's own bands, such as data bands, between the fixed ones.
        /// </summary>
        public ChildCollection<BandBase> Bands { get; }

        /// <summary>
        /// The bands in print order: title and headers, the page's own bands, then summary and
        /// footers.
        /// </summary>
        public override List<Base> ChildObjects
        {
            get
            {
                var bands = new List<Base>();
                bands.AddRange(new[] { ReportTitle, PageHeader, ColumnHeader });
                bands.AddRange(Bands);
                bands.AddRange(new[] { ReportSummary, ColumnFooter, PageFooter });
                bands.RemoveAll(x => x == null);
                return bands;
            }
        }

        public override void RemoveChild(Base child)
        {
            if (child == null) return;
            if (child == ReportTitle) ReportTitle = null;
            else if (child == PageHeader) PageHeader = null;
            else if (child == ColumnHeader) ColumnHeader = null;
            else if (child == ReportSummary) ReportSummary = null;
            else if (child == ColumnFooter) ColumnFooter = null;
            else if (child == PageFooter) PageFooter = null;
            else Bands.Remove(child as BandBase);
        }
    }
}
