/*
 * Tab item whose template close button asks the owning ClosableTabControl to close it, so that
 * control's ItemClosing handlers can still cancel the close; while CanClose is false the button
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Tab with a close button in its header, shown while <see cref="CanClose"/>.
    /// </summary>
    [TemplatePart(Name = "PART_Close", Type = typeof(Button))]
    public class ClosableTabItem : TabItem
    {
        /// <summary>
        /// Defaults to true, so every tab can be closed unless this is set otherwise.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool), typeof(ClosableTabItem), new PropertyMetadata(true));

        static ClosableTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClosableTabItem), new FrameworkPropertyMetadata(typeof(ClosableTabItem)));
        }

        public bool CanClose
        {
            get { return (bool)GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_Close") is Button close)
                close.Click += (s, e) =>
                {
                    // CanClose is read at click time, not when the handler is attached, so later
                    // changes take effect; outside a ClosableTabControl the cast yields null and
                    // the click does nothing.
                    if (CanClose)
                        (ItemsControl.ItemsControlFromItemContainer(this) as ClosableTabControl)?.CloseItem(this);
                };
        }
    }
}
