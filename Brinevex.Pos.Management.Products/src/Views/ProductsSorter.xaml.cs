/*
 * Code-behind for a product ordering screen that forwards commands and tree selection to the
 * ProductsSorterViewModel found in its DataContext. Save is enabled only while the view model
 * reports changes. Refresh is marked handled so it stops bubbling. The first load switches the
 * view model into sorting mode.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Products.Views
{
    public partial class ProductsSorter : UserControl
    {
        ProductsSorterViewModel ViewModel
        {
            // Read from DataContext on each access, so it follows any change of DataContext.
            get { return this.DataContext as ProductsSorterViewModel; }
        }

        public ProductsSorter()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps sorting mode from being set again when the control is reloaded.
            this.Loaded -= OnLoaded;

            ViewModel.IsSortingProducts = true;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.OnRefresh();
            e.Handled = true;
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ViewModel.HasChanges;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.Save();
        }

        private void OnSelectedGroupChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting a tree node that is not a group sets SelectedGroup to null.
            this.ViewModel.SelectedGroup = e.NewValue as ProductGroupViewModel;
        }

        private void OnSortTopOrBottom(object sender, RoutedEventArgs e)
        {
            // Queued at ContextIdle so it runs after the sort change has been processed by the
            // list, then scrolls the moved item into view.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.listBox.ScrollIntoView(ViewModel.SelectedItem);
            }), DispatcherPriority.ContextIdle);
        }
    }
}
