/*
 * Extends the group tree so that each group node also lists its products as ProductViewModel
 * children, unless ShowProducts is overridden to false. Every such product is also gathered into
 * the flat Products list. The root comes from the product service, sorted by the application's
 * product sort setting, instead of being assembled from the product facade. Products is rebuilt on
 * refresh and dropped on dispose.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// Base view model for group/product selector.
    /// </summary>
    /// <seealso cref="Brinevex.Pos.Management.Products.ViewModels.ProductGroupsProviderViewModelBase" />
    public abstract class ProductItemsProviderViewModelBase : ProductGroupsProviderViewModelBase
    {

        private List<Product> _products;
        private ProductEntityViewModelBase _selectedItem;
        private bool _isLoadingItems;

        /// <summary>
        /// Gets all products.
        /// </summary>
        /// <value>The products.</value>
        public List<Product> Products
        {
            get
            {
                // Created on first access, so OnGroupCreated can append to it during a load
                // without any earlier setup.
                if (this._products == null)
                {
                    this._products = new List<Product>();
                }

                return this._products;
            }
            set { this._products = value; }
        }

        /// <summary>
        /// Gets the selected item which is either <see cref="T:ProductViewModel"/> or <see cref="T:ProductGroupViewModel"/>
        /// </summary>
        public virtual ProductEntityViewModelBase SelectedItem
        {
            get { return this._selectedItem; }
            set
            {
                this._selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        protected virtual bool ShowProducts => true;

        public bool IsLoadingItems
        {
            get { return this._isLoadingItems; }
            set
            {
                this._isLoadingItems = value;
                this.OnPropertyChanged("IsLoadingItems");
            }
        }

        protected override ProductGroupViewModel GetRootGroup()
        {
            // The service's root is renamed to the translated root name and its id is cleared, so
            // the root node never stands for a stored group. LoadItems then adds its subgroups.
            var productGroup = BrinevexContainer.Resolve<IProductService>().GetRootGroup(ApplicationData.Instance.ProductSort);

            productGroup.Name = TranslationService.GetTranslation("Management.Products.Groups.Root");
            productGroup.Id = null;

            return new ProductGroupViewModel(productGroup)
            {
                IsSelected = true,
                IsExpanded = true,
                Path = productGroup.Name
            };
        }

        protected override void OnGroupCreated(ProductGroupViewModel group)
        {
            base.OnGroupCreated(group);

            if (!ShowProducts)
            {
                return;
            }

            // This runs after the group's subgroups have been added, so within a node the
            // subgroups come before its products. Products is filled in the same bottom-up order
            // in which the groups are created.
            foreach (Product product in group.ProductGroup.Items.Where(x => !x.IsGroup))
            {
                group.Items.Add(new ProductViewModel(product)
                {
                    ParentGroup = group
                });

                this.Products.Add(product);
            }
        }

        protected override void OnDisposing()
        {
            this._products = null;

            base.OnDisposing();
        }

        /// <summary>
        /// Reloads data.
        /// </summary>
        public override void OnRefresh()
        {
            // Cleared before the base reload so that products from the old tree are not kept
            // alongside the new ones.
            this._products = null;

            base.OnRefresh();
        }
    }
}
