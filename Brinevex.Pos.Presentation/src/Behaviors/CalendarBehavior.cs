/*
 * Adds a ReleaseMouseCapture attached property to Calendar. When it is set to true, the calendar
 * gets a PreviewMouseUp handler while it is loaded. On each mouse release, that handler frees the
 * mouse if a CalendarItem holds the capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Custom behavior for <see cref="Calendar" />.
    /// </summary>
    public class CalendarBehavior
    {
        /// <summary>
        /// Nullable with a null default; the getter maps an unset value to false.
        /// </summary>
        public static readonly DependencyProperty ReleaseMouseCaptureProperty =
           DependencyProperty.RegisterAttached("ReleaseMouseCapture", typeof(bool?), typeof(CalendarBehavior),
           new UIPropertyMetadata(null, OnReleaseMouseCaptureChanged));

        public static bool GetReleaseMouseCapture(Calendar calendar)
        {
            return ((bool?)calendar.GetValue(ReleaseMouseCaptureProperty)) ?? false;
        }

        public static void SetReleaseMouseCapture(Calendar calendar, bool value)
        {
            calendar.SetValue(ReleaseMouseCaptureProperty, value);
        }

        private static void OnReleaseMouseCaptureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only true wires the Loaded and Unloaded handlers; a false value takes no action
            // here.
            if ((bool)e.NewValue)
            {
                ((Calendar)d).Loaded += OnCalendarLoaded;
                ((Calendar)d).Unloaded += OnCalendarUnloaded;
            }
        }

        /// <summary>
        /// The mouse handler lives only while the calendar is loaded: it is added on Loaded and
        /// removed on Unloaded.
        /// </summary>
        private static void OnCalendarLoaded(object sender, RoutedEventArgs e)
        {
            ((Calendar)sender).PreviewMouseUp += OnCalendarPreviewMouseUp;
        }

        private static void OnCalendarUnloaded(object sender, RoutedEventArgs e)
        {
            ((Calendar)sender).PreviewMouseUp -= OnCalendarPreviewMouseUp;
        }

        private static void OnCalendarPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released only when a CalendarItem holds it, so the next mouse press goes
            // to the element under the pointer rather than to the calendar item.
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
