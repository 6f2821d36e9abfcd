// Stand-in for FastReport's PDF export filter.
namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase
    {
        public bool EmbeddingFonts { get; set; }
    }
}
