/*
 * Attached boolean properties that change how a WPF Frame behaves once they are set to true. One
 * passes the frame's DataContext to each page it navigates to, and the other cancels back and
 * forward navigation. Each change callback subscribes an anonymous handler to a frame event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Brinevex.Pos.Presentation.Behaviors
{
    public static class FrameBehavior
    {
        #region Properties declarations

        /// <summary>
        /// The default is false and the callback runs only when the value changes, so a frame must
        /// set this to true before the handler is attached.
        /// </summary>
        public static readonly DependencyProperty InheritDataContextProperty = DependencyProperty.RegisterAttached("InheritDataContext", typeof(bool), typeof(FrameBehavior), new UIPropertyMetadata(false, OnInheritDataContextChanged));

        public static readonly DependencyProperty PreventNavigationShortcutsProperty = DependencyProperty.RegisterAttached("PreventNavigationShortcuts", typeof(bool), typeof(FrameBehavior), new UIPropertyMetadata(false, OnPreventNavigationShortcutsChanged));

        #endregion Properties declarations

        #region Property wrappers

        /// <summary>
        /// The accessors take a Frame, so in XAML these properties can only be attached to frames.
        /// </summary>
        public static bool GetInheritDataContext(Frame frame)
        {
            return (bool)frame.GetValue(InheritDataContextProperty);
        }

        public static void SetInheritDataContext(Frame frame, bool value)
        {
            frame.SetValue(InheritDataContextProperty, value);
        }

        public static bool GetPreventNavigationShortcuts(Frame frame)
        {
            return (bool)frame.GetValue(PreventNavigationShortcutsProperty);
        }

        public static void SetPreventNavigationShortcuts(Frame frame, bool value)
        {
            frame.SetValue(PreventNavigationShortcutsProperty, value);
        }

        #endregion Property wrappers

        private static void OnInheritDataContextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var frame = depObj as Frame;
            if (frame == null) return;
            if (!(e.NewValue is bool)) return;
            if ((bool)e.NewValue)
            {
                frame.Navigated += delegate
                {
                    var content = frame.Content as FrameworkElement;
                    // Only pages whose DataContext is null are filled, so a page that sets its own
                    // keeps it. The frame's DataContext is read at each navigation, not when the
                    // handler was attached.
                    if (content != null && content.DataContext == null)
                    {
                        content.DataContext = frame.DataContext;
                    }
                };
            }
        }

        private static void OnPreventNavigationShortcutsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = d as Frame;
            if (f == null) return;
            if (!(e.NewValue is bool)) return;
            if ((bool)e.NewValue)
            {
                f.Navigating += delegate (object sender, NavigatingCancelEventArgs ea)
                {
                    // Cancelling in Navigating stops journal back and forward moves before they
                    // happen, while new navigations and refreshes still proceed.
                    if (ea.NavigationMode == NavigationMode.Forward
                    || ea.NavigationMode == NavigationMode.Back)
                    {
                        ea.Cancel = true;
                    }
                };
            }
        }
    }
}
