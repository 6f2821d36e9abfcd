/*
 * A WPF user control for choosing several products with a live search box, adding each chosen
 * product to a bound ObservableCollection. The product list is fetched once on a background task
 * and sorted by name, and FilteredProducts yields an empty sequence until it arrives.
 * FilteredProducts filters that list by the typed text and the selected search type. The control
 * handles the collection's CollectionChanged to refresh HasSelectedProducts and
 * ShouldDisplayNoItemsText, attaching the handler when SelectedItems is assigned and on Loaded,
 * and detaching it on Unloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Brinevex.Pos.Common;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Common.Helpers;
using Brinevex.Pos.Common.Helpers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brinevex.Wpf.Toolkit.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    public partial class ProductsLiveSearch : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<Product>), typeof(ProductsLiveSearch),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsPropertyChanged));

        public static readonly DependencyProperty NoItemsTextProperty =
            DependencyProperty.Register("NoItemsText", typeof(string), typeof(ProductsLiveSearch));

        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand Clear { get; set; }

        private List<Product> products = null;
        private string _searchText = null;

        /// <summary>
        /// The field initializer runs before the constructor, so each control starts with the
        /// application-wide search type and can then diverge from it.
        /// </summary>
        private ProductSearchType _productSearchType = ApplicationData.Instance.ProductSearchType;

        public ProductsLiveSearch()
        {
            this.InitializeComponent();

            (this.Content as FrameworkElement).DataContext = this;

            // Clear empties the bound collection in place rather than replacing it, so the owner
            // of SelectedItems sees the removals.
            this.Clear = new RelayCommand(x => this.SelectedItems.Clear());

            // Until this task assigns products, FilteredProducts yields nothing; its bindings are
            // refreshed only by SearchText or ProductSearchType changes, and the sort makes
            // filtered results come out in name order.
            SystemHelper.RunInBackground(() =>
            {
                this.products = BrinevexContainer.Resolve<IProductService>().GetProducts()
                .OrderBy(x => x.Name)
                .ToList();
            });
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems != null)
            {
                // Removing before adding leaves exactly one subscription even when
                // OnSelectedItemsPropertyChanged already attached the handler, so each change
                // raises the notifications once.
                this.SelectedItems.CollectionChanged -= this.OnSelectedItemsCollectionChanged;
                this.SelectedItems.CollectionChanged += this.OnSelectedItemsCollectionChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.SelectedItems != null)
            {
                this.SelectedItems.CollectionChanged -= this.OnSelectedItemsCollectionChanged;
            }
        }

        /// <summary>
        /// Runs on every assignment of SelectedItems, including from a binding, and attaches to the
        /// new collection so later adds and removes update the derived properties.
        /// </summary>
        private static void OnSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ProductsLiveSearch;

            if (control.SelectedItems != null)
            {
                control.SelectedItems.CollectionChanged += control.OnSelectedItemsCollectionChanged;
            }
        }

        private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasSelectedProducts));
            OnPropertyChanged(nameof(ShouldDisplayNoItemsText));
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnProductSelected(object sender, LiveSearchItemSelectedEventArgs e)
        {
            var product = e.Item as Product;

            // Duplicates are detected by Id rather than by reference, so a different instance with
            // an Id already present is skipped, and items that are not a Product are ignored.
            if (product != null && !this.SelectedItems.Any(x => x.Id.Equals(product.Id)))
            {
                SelectedItems.Add(product);
            }
        }

        private void OnSearchTypeChanged(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.liveSearch);
        }


        public ProductSearchType ProductSearchType
        {
            get
            {
                return _productSearchType;
            }
            set
            {
                _productSearchType = value;

                this.OnPropertyChanged(nameof(this.ProductSearchType));
                this.OnPropertyChanged(nameof(this.SearchWatermark));
                // Raising FilteredProducts makes the list re-filter the same text under the new
                // search type.
                this.OnPropertyChanged(nameof(FilteredProducts));
            }
        }

        public string SearchWatermark
        {
            get
            {
                // The translation key is built from the enum member name, so a member named X
                // looks up "Order.Products.Search.X".
                return TranslationService.GetTranslation($"Order.Products.Search.{this.ProductSearchType.ToString()}");
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;

                this.OnPropertyChanged(nameof(this.SearchText));
                this.OnPropertyChanged(nameof(FilteredProducts));
            }
        }

        public IEnumerable<Product> FilteredProducts
        {
            get
            {
                if (!string.IsNullOrEmpty(this.SearchText) && this.products != null)
                {
                    // The text is uppercased once here and handed to IsMatch together with the
                    // search type, which decides what a match means.
                    var searchUpperCase = this.SearchText.ToUpper();

                    foreach (var item in products.Where(x => x.IsMatch(searchUpperCase, this.ProductSearchType)))
                    {
                        yield return item;
                    }
                }

            }
        }

        public bool HasSelectedProducts
        {
            get
            {
                // Any() on a null collection throws ArgumentNullException, so this relies on
                // SelectedItems having been assigned.
                return this.SelectedItems.Any();
            }
        }

        public bool ShouldDisplayNoItemsText
        {
            get
            {
                // For example, with no selected products and NoItemsText "None" this is true; an
                // empty or null NoItemsText keeps it false.
                return !this.HasSelectedProducts && !string.IsNullOrEmpty(this.NoItemsText);
            }
        }

        public ObservableCollection<Product> SelectedItems
        {
            get { return (ObservableCollection<Product>)this.GetValue(SelectedItemsProperty); }
            set { this.SetValue(SelectedItemsProperty, value); }
        }

        public string NoItemsText
        {
            get { return (string)this.GetValue(NoItemsTextProperty); }
            set { this.SetValue(NoItemsTextProperty, value); }
        }
    }
}
