namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Pdf is the default, so an unset ExportType exports a PDF. PDF is another name of Pdf.
    /// </summary>
    public enum ExportType
    {
        Pdf,
        Excel,
        PDF = Pdf
    }
}
