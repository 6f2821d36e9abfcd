namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// Result of a products export; a cancelled export is neither completed nor in error.
    /// </summary>
    public class ExportProductsResult
    {
        public bool IsCompleted { get; set; }

        public bool IsCanceled { get; set; }

        public bool HasErrors { get; set; }

        public string ErrorMessage { get; set; }
    }
}
