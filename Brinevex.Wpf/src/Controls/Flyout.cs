/*
 * Panel driven entirely by IsOpen. Show, Hide, the template's close button and two-way bindings
 * all set the property. Its change callback switches Visibility and raises the bubbling Expanding
 * or Collapsed event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Panel shown only while <see cref="IsOpen"/>. Opening raises Expanding, closing (also by its
    /// close button) raises Collapsed.
    /// </summary>
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    public class Flyout : ContentControl
    {
        /// <summary>
        /// Binds two-way by default, so a bound source flag follows closes made through the close
        /// button; the callback runs only on an actual change, so setting true twice raises
        /// Expanding once.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedEvent ExpandingEvent = EventManager.RegisterRoutedEvent("Expanding", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            // Starts collapsed to match the false default of IsOpen, because the change callback
            // never runs for the initial value.
            Visibility = Visibility.Collapsed;
        }

        public event RoutedEventHandler Expanding { add { AddHandler(ExpandingEvent, value); } remove { RemoveHandler(ExpandingEvent, value); } }
        public event RoutedEventHandler Collapsed { add { AddHandler(CollapsedEvent, value); } remove { RemoveHandler(CollapsedEvent, value); } }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public void Show()
        {
            IsOpen = true;
        }

        public void Hide()
        {
            IsOpen = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // With no PART_Close in the template there is no close button, but IsOpen, Show and
            // Hide still work.
            if (GetTemplateChild("PART_Close") is Button close)
                close.Click += (s, e) => Hide();
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;

            // Expanding is raised while the flyout is still collapsed, so handlers run before it
            // appears; on closing it is collapsed first and Collapsed follows.
            if ((bool)e.NewValue)
            {
                flyout.RaiseEvent(new RoutedEventArgs(ExpandingEvent, flyout));
                flyout.Visibility = Visibility.Visible;
            }
            else
            {
                flyout.Visibility = Visibility.Collapsed;
                flyout.RaiseEvent(new RoutedEventArgs(CollapsedEvent, flyout));
            }
        }
    }
}
