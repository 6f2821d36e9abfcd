/*
 * Backs a product search list: the search text is passed through StringHelper.TrimToNull and
 * drives a lazily filtered SearchResult over the inherited Products, while the search type picks
 * both the match rule and the translated watermark. Setting the text signals any running
 * enumeration to stop and re-raises SearchResult so bindings enumerate again. After each
 * enumeration finishes, ShowNoResults is re-raised from the hasResults flag that the enumeration
 * left behind.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class ProductTreeViewViewModel : ProductItemsProviderViewModelBase
    {
        private string _searchProductName;

        public RelayCommand Clear { get; set; }

        private ProductSearchType _productSearchType = ProductSearchType.All;

        public ProductTreeViewViewModel()
        {
            // Clearing goes through the property setter, so it also cancels a running enumeration
            // and refreshes SearchResult.
            Clear = new RelayCommand(x => SearchProductName = null);

            // The initial search type comes from the shared application setting.
            ProductSearchType = ApplicationData.Instance.ProductSearchType;
        }

        public override void OnRefresh()
        {
            this.SearchProductName = null;

            base.OnRefresh();
        }

        public string SearchProductName
        {
            get
            {
                return _searchProductName;
            }
            set
            {
                _searchProductName = StringHelper.TrimToNull(value);

                OnPropertyChanged(() => SearchProductName);

                // Tells an enumeration of SearchResult that is already running to stop at its next
                // item. The flag is shared, so a new enumeration resets it when it starts.
                cancelEnumerator = true;

                OnPropertyChanged(() => SearchResult);
            }
        }

        private bool cancelEnumerator;
        private bool hasResults;

        public IEnumerable<Product> SearchResult
        {
            get
            {
                // This is iterator code, so it runs on the first MoveNext and not when the
                // property is read. Both flags are reset for each enumeration.
                cancelEnumerator = false;
                hasResults = false;

                if (!string.IsNullOrEmpty(SearchProductName))
                {
                    // The term is upper-cased once before it is handed to IsMatch for every
                    // product.
                    string searchTerm = SearchProductName.ToUpper();

                    foreach (var item in this.Products)
                    {
                        if (cancelEnumerator)
                        {
                            break;
                        }

                        if (item.IsMatch(searchTerm, ProductSearchType))
                        {
                            hasResults = true;
                            yield return item;
                        }
                    }
                }

                // Runs when the loop completes or breaks. It does not run if the consumer stops
                // enumerating early.
                OnPropertyChanged(() => ShowNoResults);
            }
        }

        /// <summary>
        /// For example, input "  " is stored as null and gives false, while "abc" with no matching
        /// product gives true once an enumeration has finished.
        /// </summary>
        public bool ShowNoResults => SearchProductName != null && !hasResults;

        public ProductSearchType ProductSearchType
        {
            get
            {
                return _productSearchType;
            }
            set
            {
                _productSearchType = value;

                OnPropertyChanged(() => ProductSearchType);
                OnPropertyChanged(() => SearchWatermark);
            }
        }

        public string SearchWatermark
        {
            get
            {
                return TranslationService.GetTranslation($"Order.Products.Search.{ProductSearchType.ToString()}");
            }
        }

        protected override void OnDisposing()
        {
            // Drops the product collections before base disposal runs.
            this.Products = null;
            this.ProductGroups = null;

            base.OnDisposing();
        }
    }
}
