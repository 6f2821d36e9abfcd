/*
 * Code-behind for the invoices page, run only outside the designer, wires the Refresh and Delete
 * commands to the view model taken from the DataContext and adds one button per sales-history
 * plugin to the top panel. Each button carries its plugin as DataContext, so OnPlugin can hand
 * that plugin the currently selected document and start it.
 */
using Brinevex.Pos.Common;
using Brinevex.Wpf.Toolkit;
using Brinevex.Modularity.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brinevex.Pos.ViewModels;
using System.ComponentModel;

namespace Brinevex.Pos.Presentation.Views.Invoices
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : BrinevexPage
    {
        /// <summary>
        /// Position in topPanel's children where the first plugin button goes; Insert throws if the
        /// panel holds fewer than this many children.
        /// </summary>
        private const int PLUGINS_START_INDEX = 9;

        private InvoicesViewModel ViewModel => this.DataContext as InvoicesViewModel;

        public Default()
        {
            InitializeComponent();

            // Skipping this in design mode keeps the designer from resolving plugins from the
            // container or binding commands.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.CommandBindings.Add(new CommandBinding(
                    NavigationCommands.Refresh,
                    new ExecutedRoutedEventHandler(OnRefresh)));

                this.CommandBindings.Add(new CommandBinding(
                    ApplicationCommands.Delete,
                    new ExecutedRoutedEventHandler(OnDelete),
                    new CanExecuteRoutedEventHandler(IsDocumentSelected)));

                // load plugins
                LoadPlugins();
            }
        }

        private void LoadPlugins()
        {
            // Buttons follow DisplayIndex order: plugins with DisplayIndex 3 and 1 land at child
            // index 10 and 9 respectively.
            var items = BrinevexContainer.Resolve<ItemsLocator>().GetItems<ISalesHistoryPlugin>().OrderBy(x => x.DisplayIndex);

            if (items.Any())
            {
                var i = 0;

                // Looked up once and shared by every plugin button; FindResource throws if the key
                // is missing.
                var style = this.FindResource("PluginButtonStyle") as Style;

                foreach (var item in items)
                {
                    // Consecutive indexes keep the plugins together and in sorted order after the
                    // fixed controls.
                    topPanel.Children.Insert(PLUGINS_START_INDEX + i, new Button
                    {
                        DataContext = item,
                        Style = style
                    });
                    i++;
                }
            }
        }

        private void IsDocumentSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete stays disabled until a document is selected.
            e.CanExecute = ViewModel.SelectedDocument != null;
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.DeleteDocument.Execute(null);
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.ShowInvoices();
        }

        /// <summary>
        /// A plug-in acts on the selected document.
        /// </summary>
        private void OnPlugin(object sender, RoutedEventArgs e)
        {
            // A click with no selected document does nothing.
            if (ViewModel.SelectedDocument != null)
            {
                var plugin = (ISalesHistoryPlugin)((FrameworkElement)sender).DataContext;

                // The document is assigned before Initialize so the plugin has it when it starts.
                plugin.Document = ViewModel.SelectedDocument;
                plugin.Initialize();
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            ViewModel.OnContinue("Close");
        }

        private void ToggleAllUsers(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowAllUsers = !ViewModel.ShowAllUsers;
        }
    }
}
