namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents invalid license dialog that blocks main window for a valid license.
    /// </summary>
    public interface IInvalidLicenseDialog : IModalDialog
    {
        /// <summary>
        /// Gets or sets license error, if any.
        /// </summary>
        string Error { get; set; }
    }
}
