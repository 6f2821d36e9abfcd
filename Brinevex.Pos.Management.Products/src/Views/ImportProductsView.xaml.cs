/*
 * Builds a tabbed import dialog. At construction it asks the container's item locator for the
 * visual plugins registered under "Products.Import", orders them by display index and puts each
 * into its own tab. Closing publishes a dialog event carrying false.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Core;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace Brinevex.Pos.Management.Products.Views
{
    [MapType(typeof(IImportProducts))]
    public partial class ImportProductsView : UserControl, IImportProducts
    {
        /// <summary>
        /// Initializes new instance of <see cref="ImportProductsView"/> class.
        /// </summary>
        public ImportProductsView()
        {
            InitializeComponent();

            LoadPlugins();
        }

        private void LoadPlugins()
        {
            // Lower DisplayIndex values come first, and the locator key decides which plugins
            // appear at all.
            var plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<Modularity.IVisualPlugin>("Products.Import")
                .OrderBy(x => x.DisplayIndex);

            foreach (var plugin in plugins)
            {
                this.tabControl.Items.Add(new TabItem() { Header = plugin.DisplayName, Content = plugin, MinWidth = 100 });
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Sends false as the dialog result through the shared event aggregator.
            EventAggregator.Instance.GetEvent<DialogViewEvent>().Publish(new DialogViewPayload(false));
        }
    }
}
