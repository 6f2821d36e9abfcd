namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Pdf is the default, so an unset ExportType exports a PDF.
    /// </summary>
    public enum ExportType
    {
        Pdf,
        Excel
    }
}
