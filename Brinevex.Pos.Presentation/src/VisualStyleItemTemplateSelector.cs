/*
 * Chooses the data template for point-of-sale items. Template loaders are resolved once, when the
 * type is first used, and sorted by their Order attribute. For each PosItem, the first loader that
 * returns a resource key decides the template. Otherwise the choice falls back by item type:
 * Product, then ProductGroup, then the navigation template.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation
{
    public class VisualStyleItemTemplateSelector : DataTemplateSelector
    {
        private const string PRODUCT_RESOURCE_KEY = "ProductVisualItemTemplate";
        private const string PRODUCT_GROUP_RESOURCE_KEY = "ProductGroupVisualItemTemplate";
        private const string NAVIGATION_BUTTON_RSOURCE_KEY = "NavigationItemVisualItemTemplate";

        private static readonly List<IPosItemTemplateLoader> plugins;

        static VisualStyleItemTemplateSelector()
        {
            // A loader without an OrderAttribute sorts as int.MinValue, so an unmarked loader runs
            // before one marked Order 0. OrderBy is stable, so ties keep the locator's order.
            plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IPosItemTemplateLoader>()
                .OrderBy(t => t.GetType().GetCustomAttributes<OrderAttribute>().FirstOrDefault()?.Order ?? int.MinValue)
                .ToList();
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var frameworkElement = container as FrameworkElement;

            if (frameworkElement != null && item != null && item is PosItem)
            {
                foreach (var plugin in plugins)
                {
                    // A null key means the loader declines the item, so the next loader is tried.
                    var resourceKey = plugin.GetDataTemplate(item as PosItem);

                    if (resourceKey != null)
                    {
                        return frameworkElement.FindResource(resourceKey) as DataTemplate;
                    }
                }

                if (item is Product)
                {
                    return frameworkElement.FindResource(PRODUCT_RESOURCE_KEY) as DataTemplate;
                }
                if (item is ProductGroup)
                {
                    return frameworkElement.FindResource(PRODUCT_GROUP_RESOURCE_KEY) as DataTemplate;
                }

                // Any other PosItem that no loader claimed gets this template.
                return frameworkElement.FindResource(NAVIGATION_BUTTON_RSOURCE_KEY) as DataTemplate;
            }

            // Items that are not a PosItem get no template.
            return null;
        }
    }
}
