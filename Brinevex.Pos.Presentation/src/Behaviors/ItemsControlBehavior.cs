/*
 * Adds an attached IsSwipeScrolling flag to every ItemsControl. The flag is set when a touch
 * manipulation starts on the control and cleared when it completes. The class handlers are
 * registered in the static constructor, which runs the first time a static member of this class is
 * used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Tracks touch panning on items controls: IsSwipeScrolling is true from the start of a
    /// manipulation inside the control until it completes.
    /// </summary>
    public static class ItemsControlBehavior
    {
        /// <summary>
        /// Defaults to false, so a control that has never been manipulated reports that it isn't
        /// scrolling.
        /// </summary>
        public static readonly DependencyProperty IsSwipeScrollingProperty =
            DependencyProperty.RegisterAttached("IsSwipeScrolling", typeof(bool), typeof(ItemsControlBehavior), new PropertyMetadata(false));

        static ItemsControlBehavior()
        {
            // The final argument true makes the handler run even when an inner element has already
            // marked the event handled. The manipulation events bubble, so a manipulation that
            // starts on an item reaches its ItemsControl, and every enclosing ItemsControl is
            // flagged as well.
            EventManager.RegisterClassHandler(typeof(ItemsControl), UIElement.ManipulationStartedEvent,
                new System.EventHandler<ManipulationStartedEventArgs>((s, e) => SetIsSwipeScrolling((ItemsControl)s, true)), true);
            // Completion resets the flag, so it is true only between start and completion of a
            // manipulation.
            EventManager.RegisterClassHandler(typeof(ItemsControl), UIElement.ManipulationCompletedEvent,
                new System.EventHandler<ManipulationCompletedEventArgs>((s, e) => SetIsSwipeScrolling((ItemsControl)s, false)), true);
        }

        public static bool GetIsSwipeScrolling(ItemsControl control)
        {
            return (bool)control.GetValue(IsSwipeScrollingProperty);
        }

        public static void SetIsSwipeScrolling(ItemsControl control, bool value)
        {
            control.SetValue(IsSwipeScrollingProperty, value);
        }
    }
}
