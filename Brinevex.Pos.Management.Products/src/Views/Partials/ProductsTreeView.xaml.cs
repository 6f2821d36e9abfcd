/*
 * A product picker with two sources: a tree of products and a list of search results. A double
 * click or Enter on either one calls Choose. Choose takes the product from whichever control
 * raised the event and stores it in SelectedItem, then raises the bubbling ProductSelected routed
 * event. Handlers therefore read the chosen product from SelectedItem, which is set before the
 * event is raised.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Products.Views.Partials
{
    /// <summary>
    /// Picks a product from the group tree or from a search by name; ProductSelected is raised
    /// when one is chosen (double click or Enter), and SelectedItem holds it.
    /// </summary>
    public partial class ProductsTreeView : UserControl, IDisposable
    {
        /// <summary>
        /// Registered as a bubbling event, so a handler on any ancestor element receives it.
        /// </summary>
        public static readonly RoutedEvent ProductSelectedEvent = EventManager.RegisterRoutedEvent(nameof(ProductSelected), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductsTreeView));

        public ProductsTreeView()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler ProductSelected
        {
            add { AddHandler(ProductSelectedEvent, value); }
            remove { RemoveHandler(ProductSelectedEvent, value); }
        }

        public Product SelectedItem { get; private set; }

        public void FocusSearchBox()
        {
            tbxSearch.Focus();
        }

        public void Dispose()
        {
            // Only the view model is disposed here; the owner of this control has to call Dispose.
            viewModel.Dispose();
        }

        private void OnItemChosen(object sender, MouseButtonEventArgs e)
        {
            Choose(sender);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys other than Enter are ignored.
            if (e.Key == Key.Enter)
            {
                Choose(sender);
            }
        }

        private void Choose(object sender)
        {
            // In the tree, a node counts only if it is a ProductViewModel; any other node, such as
            // a group, gives null. For any other sender the search result's selection is used.
            var item = sender == treeView ? (treeView.SelectedItem as ProductViewModel)?.Product : searchResult.SelectedItem as Product;

            // When nothing usable is chosen, SelectedItem keeps its previous value and no event is
            // raised.
            if (item != null)
            {
                SelectedItem = item;
                RaiseEvent(new RoutedEventArgs(ProductSelectedEvent, this));
            }
        }
    }
}
