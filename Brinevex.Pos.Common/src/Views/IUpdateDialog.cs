namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents application update dialog.
    /// </summary>
    public interface IUpdateDialog : IModalDialog
    {
        /// <summary>
        /// Gets or sets update version.
        /// </summary>
        string Version { get; set; }
    }
}
