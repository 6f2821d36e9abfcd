using Brinevex.Pos.Common.Events;
using System;
using System.Windows;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Numeric keyboard dialog.
    /// </summary>
    public interface INumericKeyboard : ITopDialog
    {
        /// <summary>
        /// Occurs when input value is changed.
        /// </summary>
        event EventHandler<NumericKeyboardEventArgs> ValueChanged;

        /// <summary>
        /// Occurs when user cancels value input.
        /// </summary>
        event EventHandler Canceled;

        /// <summary>
        /// Gets or sets keyboard title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets subtitle.
        /// </summary>
        string Subtitle { get; set; }

        /// <summary>
        /// Gets or sets input value.
        /// </summary>
        decimal Value { get; set; }

        /// <summary>
        /// Gets or sets whether negative values are allowed.
        /// </summary>
        bool AllowNegativeValue { get; set; }

        /// <summary>
        /// Gets or sets minimum allowed input value.
        /// </summary>
        decimal MinValue { get; set; }
    }
}
