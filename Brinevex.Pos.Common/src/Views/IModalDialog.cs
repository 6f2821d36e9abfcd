namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Closing sets DialogResult: null when no result was given, as for a WPF window.
    /// </summary>
    public interface IModalDialog
    {
        /// <summary>
        /// Shows modal dialog.
        /// </summary>
        /// <returns>Specifies how a window was closed.</returns>
        bool? ShowDialog();

        /// <summary>
        /// Gets a value that indicates whether the window was closed by the BackdropBorder_MouseDown method in modal mode.
        /// </summary>
        bool? DialogResult { get; }

        /// <summary>
        /// Gets a value that indicates whether the window should be closed with backdrop mouse click.
        /// </summary>
        bool AllowBackdrop { get; }

        /// <summary>
        /// Closes the current window.
        /// </summary>
        void Close();
    }
}
