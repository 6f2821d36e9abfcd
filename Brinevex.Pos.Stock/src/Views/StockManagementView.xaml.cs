/*
 * Stock management screen, registered as a management plugin under the Management.Stock access
 * key. It supplies its tab name, index and icon, and routes Refresh, Print and selected-row
 * double-clicks to the viewModel field. Print is enabled only while no search result is selected.
 * Close removes one command binding and disposes the StockViewModel held in DataContext.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Stock.ViewModels;
using Brinevex.Pos.Stock.Views;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Stock.Views
{
    [AccessKeyAttribute("Management.Stock")]
    public partial class StockManagementView : UserControl, IManagementPlugin
    {
        /// <summary>
        /// Parsed once per process and shared by every instance.
        /// </summary>
        private static readonly Geometry _icon = Geometry.Parse(@"M 1 3 L 1 15 L 49 15 L 49 3 L 1 3 z M 3 17 L 3 48 L 47 48 L 47 17 L 3 17 z M 17.5 20 L 32.5 20 C 33.881 20 35 21.119 35 22.5 C 35 23.881 33.881 25 32.5 25 L 17.5 25 C 16.119 25 15 23.881 15 22.5 C 15 21.119 16.119 20 17.5 20 z");
        static StockManagementView()
        {
            // Freezing makes the shared Geometry read-only, which lets it be used from any thread
            // and by any instance.
            _icon.Freeze();
        }

        public StockManagementView()
        {
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint, CanPrint));
        }

        private void CanPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            // Printing is disabled while a search result is selected.
            e.CanExecute = !this.viewModel.IsSearchResultSelected;
        }

        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Print(false);
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.OnRefresh();
        }

        #region IManagementPlugin Members

        public int DisplayIndex
        {
            get { return 30; }
        }

        public string DisplayName
        {
            get { return TranslationService.GetTranslation("Stock"); }
        }

        #endregion
        #region IVisualPlugin Members

        public object Icon
        {
            get { return _icon; }
        }

        public void Close()
        {
            // Removes whichever binding is at index 0. When only the constructor's two bindings
            // exist, that is Refresh, and Print stays.
            this.CommandBindings.RemoveAt(0);

            // dispose viewmodel
            ((StockViewModel)this.DataContext).Dispose();
        }

        public void Initialize()
        {
        }

        #endregion

        private void OnRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button event on an already selected row opens the history. Marking the
            // event handled stops it from routing further.
            if (e.ChangedButton == MouseButton.Left &&
                sender is DataGridRow && ((DataGridRow)sender).IsSelected)
            {
                // No parameter is passed, so the command acts on the view model's own state.
                this.viewModel.StockHistory.Execute(null);

                e.Handled = true;
            }
        }

        private void OnSearchTypeChanged(object sender, RoutedEventArgs e)
        {
            // Returns keyboard focus to the search box after the search type changes.
            Keyboard.Focus(tbxSearch);
        }

        private void OnSelectedGroupChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selected item that is not a ProductGroupViewModel sets SelectedGroup to null.
            viewModel.SelectedGroup = ((TreeView)sender).SelectedItem as ProductGroupViewModel;
        }
    }
}
