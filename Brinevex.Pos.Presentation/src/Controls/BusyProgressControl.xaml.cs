/*
 * Exposes a progress maximum, a current value and a cancel command as dependency properties, so
 * bindings can drive the control's XAML; the code-behind only loads that XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Controls
{
    /// <summary>
    /// The busy indicator of work that reports its progress and may be cancelled.
    /// </summary>
    public partial class BusyProgressControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so both integer properties start at 0 until set or bound.
        /// </summary>
        public static readonly DependencyProperty ProgressMaximumProperty =
            DependencyProperty.Register(nameof(ProgressMaximum), typeof(int), typeof(BusyProgressControl));

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register(nameof(ProgressValue), typeof(int), typeof(BusyProgressControl));

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(BusyProgressControl));

        public BusyProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The CLR wrappers only pass through GetValue and SetValue; bindings set the dependency
        /// property directly and skip any code added to these accessors.
        /// </summary>
        public int ProgressMaximum
        {
            get => (int)GetValue(ProgressMaximumProperty);
            set => SetValue(ProgressMaximumProperty, value);
        }

        public int ProgressValue
        {
            get => (int)GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }
    }
}
