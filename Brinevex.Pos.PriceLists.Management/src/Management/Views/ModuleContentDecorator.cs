using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.PriceLists.Management.Views
{
    /// <summary>
    /// Shows the price lists screen under its header; IsContentEnabled is the licence state of the
    /// screen, read once when the decorator is made. No licence verifies here, so it stays false
    /// and the screen's editing commands stay off (a new, unsaved price list aside).
    /// </summary>
    public class ModuleContentDecorator : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ModuleContentDecorator));

        public static readonly DependencyProperty IsContentEnabledProperty = DependencyProperty.Register("IsContentEnabled", typeof(bool), typeof(ModuleContentDecorator), new PropertyMetadata(false));

        public ModuleContentDecorator()
        {
            LicenseChecker.BindToDecorator(this);
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool IsContentEnabled
        {
            get { return (bool)GetValue(IsContentEnabledProperty); }
            set { SetValue(IsContentEnabledProperty, value); }
        }
    }
}
