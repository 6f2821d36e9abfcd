/*
 * A WPF user control that looks up products held by ProductFacade.Instance by product code,
 * barcode or name, and exposes the matches as a lazily evaluated Products sequence that its own
 * XAML binds to. Each search setter stores the value through TrimToNull, raises its own change
 * notification and then calls Reload. Reload sets a cancel flag and asks bindings to re-read
 * Products, and each new enumeration clears that flag. Arrow, Page Down or Enter keys in a search
 * box move focus into the result list and write its first item into the two-way SelectedProduct
 * dependency property.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Brinevex.Common.Helpers;
using System.Windows.Input;
using System.Collections.Generic;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    /// <summary>
    /// Interaction logic for ProductSearchControl.xaml
    /// </summary>
    public partial class ProductSearchControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand Clear { get; set; }

        private string _searchProductName;
        private string _searchProductCode;
        private string _searchBarcode;

        /// <summary>
        /// Set by Reload and cleared when an enumeration of Products starts; only the name scan
        /// checks it, so a scan still running stops yielding at its next step once any search value
        /// changes.
        /// </summary>
        private bool cancelEnumerator = false;

        /// <summary>
        /// Two-way by default, so a binding on SelectedProduct writes the product chosen here back
        /// to its source without declaring Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedProductProperty =
            DependencyProperty.Register("SelectedProduct", typeof(Product), typeof(ProductSearchControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ProductSearchControl()
        {
            InitializeComponent();

            // In the designer none of this runs; at run time the content's DataContext is the
            // control itself, which is what lets the XAML bind to Products, Clear and the search
            // properties.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                (this.Content as FrameworkElement).DataContext = this;

                // The command parameter is cast to TextBox, so any other parameter type throws
                // InvalidCastException before OnClear runs.
                this.Clear = new RelayCommand((textBox) =>
                {
                    this.OnClear((System.Windows.Controls.TextBox)textBox);
                });

                this.Loaded += this.OnLoaded;
            }
        }

        private void OnClear(TextBox textBox)
        {
            textBox.Clear();
            textBox.Focus();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching here limits the initial focus to the first Loaded event, so re-adding the
            // control to the visual tree does not steal focus again.
            this.Loaded -= this.OnLoaded;

            this.tbxProductName.Focus();
        }

        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                // Key.Next is WPF's name for Page Down.
                case Key.Next:
                case Key.Down:
                    if(lstProducts.HasItems)
                    {
                        e.Handled = true;

                        // The container can be null when the first item has no generated container
                        // yet, in which case keyboard focus falls back to the list box itself.
                        var item = lstProducts.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;

                        if(item != null)
                        {
                            item.Focus();
                            Keyboard.Focus(item);
                            FocusManager.SetFocusedElement(this, item);
                        }
                        else
                        {
                            Keyboard.Focus(lstProducts);
                            FocusManager.SetFocusedElement(this, lstProducts);
                        }

                        // Selection is set from the items collection, so it happens whichever
                        // element received focus above.
                        this.SelectedProduct = lstProducts.Items[0] as Product;
                    }
                    break;
                default:
                    break;
            }
        }

        public IEnumerable<Product> Products
        {
            get
            {
                // As an iterator, this body runs on the first MoveNext of an enumeration, not when
                // the getter is called.
                this.cancelEnumerator = false;

                // Only one criterion applies, in the order code, barcode, name; with all three
                // null the sequence is empty.
                if (!string.IsNullOrEmpty(this.SearchProductCode))
                {
                    // The code is uppercased before the lookup, so typing "ab12" finds an entry
                    // keyed "AB12", while the barcode below is looked up exactly as typed.
                    if (ProductFacade.Instance.Products.ContainsKey(this.SearchProductCode.ToUpper()))
                    {
                        yield return ProductFacade.Instance.Products[this.SearchProductCode.ToUpper()];
                    }
                }
                else if (!string.IsNullOrEmpty(this.SearchBarcode))
                {
                    if (ProductFacade.Instance.BarCodes.ContainsKey(this.SearchBarcode))
                    {
                        yield return ProductFacade.Instance.BarCodes[this.SearchBarcode];
                    }
                }
                else if (!string.IsNullOrEmpty(this.SearchProductName))
                {
                    foreach (var product in ProductFacade.Instance.ProductList)
                    {
                        if (this.cancelEnumerator)
                        {
                            break;
                        }

                        // Both sides are uppercased, making this a case-insensitive substring
                        // match, e.g. "mil" matches a product named "Milk".
                        if (string.IsNullOrEmpty(this.SearchProductName) || product.Name.ToUpper().Contains(this.SearchProductName.ToUpper()))
                        {
                            yield return product;
                        }
                    }
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Reload()
        {
            // The flag is raised before the notification so the scan already in progress stops,
            // while the enumeration started by the refreshed binding resets it to false.
            this.cancelEnumerator = true;

            this.OnPropertyChanged(nameof(this.Products));
        }

        public Product SelectedProduct
        {
            get { return (Product)this.GetValue(SelectedProductProperty); }
            set { this.SetValue(SelectedProductProperty, value); }
        }

        public string SearchProductCode
        {
            get
            {
                return _searchProductCode;
            }
            set
            {
                _searchProductCode = value.TrimToNull();

                this.OnPropertyChanged(nameof(this.SearchProductCode));

                this.Reload();
            }
        }

        public string SearchProductName
        {
            get
            {
                return _searchProductName;
            }
            set
            {
                _searchProductName = value.TrimToNull();

                this.OnPropertyChanged(nameof(this.SearchProductName));

                this.Reload();
            }
        }


        public string SearchBarcode
        {
            get
            {
                return _searchBarcode;
            }
            set
            {
                _searchBarcode = value.TrimToNull();

                this.OnPropertyChanged(nameof(this.SearchBarcode));

                this.Reload();
            }
        }
    }
}
