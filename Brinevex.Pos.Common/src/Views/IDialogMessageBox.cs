using System.Windows;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents dialog window that takes title, message and buttons as parameters.
    /// </summary>
    public interface IDialogMessageBox : IModalDialog
    {
        /// <summary>
        /// Gets or sets dialog title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets dialog message.
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Gets or sets dialog buttons.
        /// </summary>
        MessageBoxButton MessageBoxButton { get; set; }

        /// <summary>
        /// Gets or sets dialog type. If type is <see cref="DialogType.None"/>, logo is not visible.
        /// </summary>
        DialogType DialogType { get; set; }
    }
}
