/*
 * Holds a decimal Value, default 0, as a dependency property that binds two-way unless a binding
 * says otherwise. The style key override makes WPF take this control's template from the theme
 * resources. Once that template is applied, its up and down buttons, when present, add or subtract
 * one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Number box with up and down buttons that change <see cref="Value"/> by one.
    /// </summary>
    [TemplatePart(Name = "PART_Up", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Down", Type = typeof(ButtonBase))]
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Either part may be missing or of another type, which leaves that direction without a
            // button; at decimal's limits the step throws OverflowException.
            if (GetTemplateChild("PART_Up") is ButtonBase up)
                up.Click += (s, e) => Value++;

            if (GetTemplateChild("PART_Down") is ButtonBase down)
                down.Click += (s, e) => Value--;
        }
    }
}
