using Brinevex.Pos.Common.Events;
using System;

namespace Brinevex.Pos.Common.Views
{
    /// <summary>
    /// Represents period selection modal dialog.
    /// </summary>
    public interface IPeriodSelection : IModalDialog
    {
        /// <summary>
        /// Occurs when period is selected.
        /// </summary>
        event EventHandler<SelectedPeriodEventArgs> PeriodSelected;

        /// <summary>
        /// Gets or sets window title.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets start date.
        /// </summary>
        DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets end date.
        /// </summary>
        DateTime End { get; set; }
    }
}
