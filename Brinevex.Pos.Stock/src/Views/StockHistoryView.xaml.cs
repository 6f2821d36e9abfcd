/*
 * Displays the stock history of one product. The constructor hands the product to the view model
 * held in DataContext, Refresh runs the history query, and focus moves to the start date after
 * loading.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Stock.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Stock.Views
{
    public partial class StockHistoryView : UserControl
    {
        private StockHistoryViewModel ViewModel { get { return DataContext as StockHistoryViewModel; } }

        public StockHistoryView(Product product)
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));

            // ViewModel is cast from DataContext, so this line must follow InitializeComponent;
            // without a StockHistoryViewModel there, this line throws.
            ViewModel.Product = product;

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Queued at Input priority, so focus is set after the current loading work has been
            // processed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                dtStart.Focus();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.ShowHistory();
        }
    }
}
