/*
 * Picks the data template for each button-bar item. Items implementing INotificationIndicator get
 * the indicator template, and any other non-null item gets the default template, looked up as a
 * resource from the container element.
 */
using Brinevex.Pos.Core;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation
{ 
    public class ButtonBarPluginTemplateSelector: DataTemplateSelector
    {
        private const string DEFAULT_TEMPLATE_RESOURCE_KEY = "ButtonBarPluginDefaultTemplate";
        private const string NOTIFICATIONS_TEMPLATE_RESOURCE_KEY = "ButtonBarPluginIndicatorTemplate";

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;

            if (frameworkElement != null && item != null)
            {
                if(item is INotificationIndicator)
                {
                    // FindResource throws if the key is missing. The as cast gives null if the
                    // resource is not a DataTemplate.
                    return frameworkElement.FindResource(NOTIFICATIONS_TEMPLATE_RESOURCE_KEY) as DataTemplate;
                }

                return frameworkElement.FindResource(DEFAULT_TEMPLATE_RESOURCE_KEY) as DataTemplate;
            }

            // There is no lookup when the container is not a FrameworkElement.
            return null;
        }
    }
}
