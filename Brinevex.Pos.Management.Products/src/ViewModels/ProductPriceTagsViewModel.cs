/*
 * Backs the price-tag printing screen. The user searches the product list, picks products, and
 * chooses a barcode type, paper size and copy count; the printing code then reads PrintProducts
 * and PrintBarcodeType. Barcode type, page size and the product-code flag are stored directly in
 * the PriceTagsLayout taken from configuration. Paper size and page dimensions are kept in step: a
 * predefined size writes its dimensions into the layout, and a typed dimension that no longer
 * matches switches the selection to the last, custom entry. Layout is only loaded outside design
 * mode.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using FastReport.Barcode;
using FastReport.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class ProductPriceTagsViewModel : ViewModelBase
    {
        public RelayCommand ClearSelectedProducts { get; set; }

        private List<Product> _products;
        private string _searchText;
        private ProductSearchType _productSearchType = ProductSearchType.Name;
        /// <summary>
        /// Display names offered in the view. They must match the constants below character for
        /// character, because PrintBarcodeType switches on the chosen string.
        /// </summary>
        private static List<string> BarcodeTypesCollection = new List<string> {
            "EAN8",
            "EAN13",
            "UPC A",
            "UPC E0",
            "UPC E1",
            "CODE 39",
            "CODE 128",
            "CODE 93",
            "Interleaved 2 of 5 (ITF)",
            "CODABAR"
        };

        /// <summary>
        /// Built per instance, with the custom entry last and sized 0 by 0. The code below relies
        /// on that entry being last and on its zero height.
        /// </summary>
        private List<PaperSize> PaperSizesCollection = new List<PaperSize>
        {
            new PaperSize("A3", 297f, 420f),
            new PaperSize("A4", 210f, 297f),
            new PaperSize("A5", 148.08f, 210.06f),
            new PaperSize("Letter", 215.9f, 279.4f),
            new PaperSize("Legal", 215.9f, 355.6f),
            new PaperSize(TranslationService.GetTranslation("Management.Products.PriceTags.Layout.PaperSize.Custom"), 0, 0)
        };

        private PaperSize _selectedPaperSize;

        public ObservableCollection<Product> SelectedProducts { get; set; } = new ObservableCollection<Product>();

        /// <summary>
        /// Each product is printed this many times in a row; zero or less prints nothing.
        /// </summary>
        public int NumberOfCopies { get; set; } = 1;

        /// <summary>
        /// Taken from the application setting once, when the view model is created.
        /// </summary>
        public bool IsTaxInclusivePrice { get; set; } = ApplicationData.Instance.UseTaxInclusiveSalesPrice;

        private const string BARCODE_EAN8 = "EAN8";
        private const string BARCODE_EAN13 = "EAN13";
        private const string BARCODE_UPC_A = "UPC A";
        private const string BARCODE_UPC_E0 = "UPC E0";
        private const string BARCODE_UPC_E1 = "UPC E1";
        private const string CODE_39 = "CODE 39";
        private const string CODE_128 = "CODE 128";
        private const string CODE_93 = "CODE 93";
        private const string ITF = "Interleaved 2 of 5 (ITF)";
        private const string CODABAR = "CODABAR";

        public ProductPriceTagsViewModel()
        {
            // In design mode the layout, the collection handler and the clear command are not set
            // up.
            if (!IsInDesignMode)
            {
                Layout = Configuration<Config>.Instance.PriceTagsLayout;

                // Keeps HasSelectedProducts in step with additions, removals and Clear. The
                // handler is detached again in OnDisposing.
                SelectedProducts.CollectionChanged += OnSelectedProductsChanged;

                this.ClearSelectedProducts = new RelayCommand(x =>
                {
                    SelectedProducts.Clear();
                });
            }
        }

        private void OnSelectedProductsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(nameof(this.HasSelectedProducts));
        }

        /// <summary>
        /// Lazy: yields each product NumberOfCopies times in a row, so [A, B] with 2 copies gives
        /// A, A, B, B.
        /// </summary>
        private IEnumerable<Product> GetPrintProducts(IEnumerable<Product> list)
        {
            int i = 0;

            foreach (var product in list)
            {
                for (i = 0; i < NumberOfCopies; i++)
                {
                    yield return product;
                }
            }
        }

        public List<string> BarcodeTypes
        {
            get
            {
                // Reading the list also sets the selection. If the layout has no barcode type, the
                // first entry, "EAN8", is written into it.
                if (SelectedBarcodeType == null)
                {
                    SelectedBarcodeType = Layout.BarcodeType ?? BarcodeTypesCollection.First();
                }

                return BarcodeTypesCollection;
            }
        }

        public string SelectedBarcodeType
        {
            get
            {
                return this.Layout.BarcodeType;
            }

            set
            {
                this.Layout.BarcodeType = value;
            }
        }

        public List<PaperSize> PaperSizes
        {
            get
            {
                if (this._selectedPaperSize == null)
                {
                    // Picks the predefined size whose dimensions exactly equal the layout's, or
                    // else the custom entry. A 210 by 297 layout selects A4; a 100 by 50 layout
                    // selects custom.
                    this._selectedPaperSize = PaperSizesCollection.FirstOrDefault(x => x.Height == Layout.PageHeight && x.Width == Layout.PageWidth)
                                ?? PaperSizesCollection.Last();
                }

                return PaperSizesCollection;
            }
        }

        public PaperSize SelectedPaperSize
        {
            get { return this._selectedPaperSize; }
            set
            {
                if (this._selectedPaperSize != value)
                {
                    this._selectedPaperSize = value;

                    // Only sizes with a positive height are copied into the layout. The custom
                    // entry has height 0, so selecting it keeps the current dimensions.
                    if (value.Height > 0 && value.Height > 0)
                    {
                        // predefined paper size, update layout
                        Layout.PageWidth = value.Width;
                        Layout.PageHeight = value.Height;

                        this.OnPropertyChanged(nameof(this.Layout));
                        this.OnPropertyChanged(nameof(this.PageWidth));
                        this.OnPropertyChanged(nameof(this.PageHeight));
                    }

                    this.OnPropertyChanged("SelectedPaperSize");
                }
            }
        }

        public float PageWidth
        {
            get { return this.Layout.PageWidth; }
            set
            {
                // Equal values do nothing, so a write-back of the same value from the view raises
                // no notification.
                if (this.Layout.PageWidth != value)
                {
                    this.Layout.PageWidth = value;

                    // Change paper size to custom
                    if (value != SelectedPaperSize.Width)
                    {
                        // Example: with A4 selected, setting the width to 200 differs from 210 and
                        // switches to custom. The custom entry's zero height leaves the new width
                        // in place.
                        SelectedPaperSize = PaperSizes.Last();
                    }

                    this.OnPropertyChanged("Layout");
                }
            }
        }

        public float PageHeight
        {
            get { return this.Layout.PageHeight; }
            set
            {
                if (this.Layout.PageHeight != value)
                {
                    this.Layout.PageHeight = value;

                    // Change paper size to custom
                    if (value != SelectedPaperSize.Height)
                    {
                        // Same rule for height: a value different from the selected size's height
                        // moves the selection to custom.
                        SelectedPaperSize = PaperSizes.Last();
                    }

                    this.OnPropertyChanged("Layout");
                }
            }
        }

        public List<Product> Products
        {
            get
            {
                if (this._products == null)
                {
                    // Loaded from the product service once and sorted by name; later product
                    // changes are not picked up by this instance.
                    this._products = BrinevexContainer.Resolve<IProductService>().GetProducts()
                        .OrderBy(x => x.Name)
                        .ToList();
                }

                return this._products;
            }
        }

        public ProductSearchType ProductSearchType
        {
            get
            {
                return this._productSearchType;
            }
            set
            {
                this._productSearchType = value;
                this.OnPropertyChanged("ProductSearchType");

                this.OnPropertyChanged(nameof(SearchWatermark));
            }
        }

        public string SearchWatermark
        {
            get
            {
                // The watermark key follows the search type, e.g. Order.Products.Search.Name for a
                // name search.
                return TranslationService.GetTranslation($"Order.Products.Search.{ProductSearchType.ToString()}");
            }
        }

        public string SearchText
        {
            get
            {
                return this._searchText;
            }
            set
            {
                this._searchText = value;
                this.OnPropertyChanged("SearchText");

                // FilteredProducts is computed on every read, so announcing it makes the view
                // query again with the new text.
                this.OnPropertyChanged(nameof(FilteredProducts));
            }
        }

        public IEnumerable<Product> FilteredProducts
        {
            get
            {
                // Empty search text yields no products rather than the full list. Otherwise each
                // product is tested with IsMatch using the current search type.
                if (!string.IsNullOrEmpty(this.SearchText))
                {
                    foreach (var product in this.Products.Where(x => x.IsMatch(SearchText, ProductSearchType)))
                    {
                        yield return product;
                    }
                }
            }
        }

        public IEnumerable<Product> PrintProducts
        {
            get
            {
                // With nothing selected, every loaded product is printed.
                if (SelectedProducts.Any())
                {
                    return GetPrintProducts(SelectedProducts);
                }
                else
                {
                    return GetPrintProducts(Products);
                }
            }
        }

        public BarcodeBase PrintBarcodeType
        {
            get
            {
                switch (SelectedBarcodeType)
                {
                    case BARCODE_EAN13:
                        return new BarcodeEAN13();
                    case BARCODE_EAN8:
                        return new BarcodeEAN8();
                    case BARCODE_UPC_A:
                        return new BarcodeUPC_A();
                    case BARCODE_UPC_E0:
                        return new BarcodeUPC_E0();
                    case BARCODE_UPC_E1:
                        return new BarcodeUPC_E1();
                    case CODE_39:
                        return new Barcode39();
                    case CODE_128:
                        return new Barcode128();
                    case CODE_93:
                        return new Barcode93();
                    case ITF:
                        return new Barcode2of5Interleaved();
                    case CODABAR:
                        return new BarcodeCodabar();


                    // An unknown or missing barcode name prints as EAN-13.
                    default:
                        return new BarcodeEAN13();
                }
            }
        }

        public bool IsCodeEnabled
        {
            get
            {
                // Passes straight through to the layout; no change notification is raised.
                return Layout.PrintProductCode;
            }
            set
            {
                Layout.PrintProductCode = value;
            }
        }

        public PriceTagsLayout Layout { get; set; }

        public void AddProduct(Product product)
        {
            // Null products, and products whose id matches one already selected, are ignored.
            if (product != null && !SelectedProducts.Any(x => x.Id.Equals(product.Id)))
            {
                this.SelectedProducts.Add(product);
            }
        }

        public bool HasSelectedProducts
        {
            get { return SelectedProducts.Any(); }
        }

        protected override void OnDisposing()
        {
            this.SelectedProducts.CollectionChanged -= OnSelectedProductsChanged;

            base.OnDisposing();
        }

        /// <summary>
        /// Immutable name and dimensions; the predefined values are in millimetres. Only the
        /// three-argument constructor sets values; the parameterless one leaves the name null and
        /// both dimensions 0.
        /// </summary>
        public class PaperSize
        {
            public PaperSize() { }

            public PaperSize(string name, float width, float height)
            {
                Name = name;
                Width = width;
                Height = height;
            }

            public string Name { get; }
            public float Width { get; }
            public float Height { get; }
        }
    }
}
