using System.Windows;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// One step of a <see cref="GuidedTour"/>: a hint with title and text shown beside its target.
    /// </summary>
    public class GuidedTourItem
    {
        public enum ItemPlacement
        {
            Bottom,
            Top,
            Left,
            Right
        }

        public string Title { get; set; }

        public string Content { get; set; }

        public FrameworkElement Target { get; set; }

        /// <summary>Shown in place of Target when Target is not visible (e.g. a context menu's items).</summary>
        public FrameworkElement[] AlternateTargets { get; set; }

        public ItemPlacement Placement { get; set; }

        /// <summary>Whether the target gets keyboard focus when this step shows.</summary>
        public bool AutoFocus { get; set; }
    }
}
