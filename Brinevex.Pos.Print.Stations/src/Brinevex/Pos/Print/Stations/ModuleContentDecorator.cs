/*
 * A templated WPF control that frames module content under a header and exposes license state as
 * bindable properties. The static constructor registers four dependency properties, with both
 * flags defaulting to false. It also overrides the default style key, so the control's template
 * comes from a theme style keyed on this type. Each new instance then asks LicenseChecker to set
 * IsContentEnabled and ProductExists by reflection, so a template can disable or replace the
 * content when the license is not valid.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Pos.Print.Stations
{
    /// <summary>
    /// Lets XAML child content fill the Content property without naming it.
    /// </summary>
    [ContentProperty("Content")]
    public class ModuleContentDecorator : Control
    {

        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty ContentProperty;
        public static readonly DependencyProperty IsContentEnabledProperty;
        public static readonly DependencyProperty ProductExistsProperty;

        static ModuleContentDecorator()
        {
            HeaderProperty = DependencyProperty.Register("Header",
                typeof(object),
                typeof(ModuleContentDecorator));

            ContentProperty = DependencyProperty.Register("Content",
                typeof(object),
                typeof(ModuleContentDecorator));

            IsContentEnabledProperty = DependencyProperty.Register("IsContentEnabled",
                typeof(bool),
                typeof(ModuleContentDecorator),
                new PropertyMetadata(false));

            ProductExistsProperty = DependencyProperty.Register("ProductExists",
                typeof(bool),
                typeof(ModuleContentDecorator),
                new PropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModuleContentDecorator),
                new FrameworkPropertyMetadata(typeof(ModuleContentDecorator)));
        }

        public ModuleContentDecorator()
        {
            LicenseChecker.BindToDecorator(this);
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsContentEnabled
        {
            get { return (bool)GetValue(IsContentEnabledProperty); }
            set { SetValue(IsContentEnabledProperty, value); }
        }

        /// <summary>
        /// True whenever a print-stations product could be loaded, even if its license has lapsed.
        /// </summary>
        public bool ProductExists
        {
            get { return (bool)GetValue(ProductExistsProperty); }
            set { SetValue(ProductExistsProperty, value); }
        }

    }
}
