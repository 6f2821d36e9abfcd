/*
 * Tree node for a product group. Items holds child rows of either kind. Groups filters out the
 * child groups, and Products flattens every product in the subtree. Checking a group pushes the
 * same state down to all its descendant groups, and expanding a group expands all its ancestors.
 * Disposal detaches the collection handler and disposes each child.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class ProductGroupViewModel : ProductEntityViewModelBase
    {
        private bool _isExpanded;
        private ObservableCollection<ProductEntityViewModelBase> _items;
        private ProductGroup _productGroup;
        private bool _isChecked;

        public ProductGroupViewModel() : base()
        {

        }

        public ProductGroupViewModel(ProductGroup productGroup) : this()
        {
            this.ProductGroup = productGroup;
        }
        /// <summary>
        /// Setting IsChecked on a child already propagates when its value changes. The explicit
        /// recursion also reaches deeper groups under a child whose flag already matched.
        /// </summary>
        private void SetIsChecked(ProductGroupViewModel group, bool isChecked)
        {
            group.IsChecked = isChecked;

            foreach (var productGroup in group.Groups.OfType<ProductGroupViewModel>())
            {
                SetIsChecked(productGroup, isChecked);
            }
        }

        public ProductGroup ProductGroup
        {
            get
            {
                return _productGroup;
            }
            set
            {
                _productGroup = value;

                // An empty property name reports that every property changed, because Name, Color,
                // Item and the id all come from the new group.
                base.OnPropertyChanged(string.Empty);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }
            set
            {
                this._isExpanded = value;

                OnPropertyChanged(nameof(IsExpanded));

                // Expanding walks up through ParentGroup so this node becomes visible. Collapsing
                // leaves the parents as they are.
                if (value && ParentGroup != null)
                {
                    ParentGroup.IsExpanded = true;
                }
            }
        }

        public override string Name
        {
            get
            {
                return this.ProductGroup?.Name;
            }
            set
            {
                // The Name and Color setters need ProductGroup to be set. The getters return null
                // without it.
                this.ProductGroup.Name = value;

                OnPropertyChanged(nameof(Name));
            }
        }

        public string Color
        {
            get
            {
                return this.ProductGroup?.Color;
            }

            set
            {
                this.ProductGroup.Color = value;

                OnPropertyChanged(nameof(Color));
            }
        }

        public string Path { get; set; }

        /// <summary>
        /// Created on first read, with the handler attached once. Any add, remove or replace then
        /// re-notifies Groups and Products.
        /// </summary>
        public ObservableCollection<ProductEntityViewModelBase> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<ProductEntityViewModelBase>();

                    _items.CollectionChanged += OnItemsCollectionChanged;
                }

                return _items;
            }
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Groups));
            OnPropertyChanged(nameof(Products));
        }

        public IEnumerable<ProductEntityViewModelBase> Groups
        {
            get
            {
                return Items.Where(x => x is ProductGroupViewModel);
            }
        }

        /// <summary>
        /// Yields products in Items order and descends into each subgroup where it sits. Example:
        /// Items = [P1, subgroup with P2, P3] yields P1, P2, P3. Group rows themselves are never
        /// yielded.
        /// </summary>
        public IEnumerable<ProductEntityViewModelBase> Products
        {
            get
            {
                foreach (var item in Items)
                {
                    if (item is ProductGroupViewModel)
                    {
                        var products = ((ProductGroupViewModel)item).Products;

                        foreach (var product in products)
                        {

                            yield return product;
                        }
                    }
                    else
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Two null ids count as the same. Otherwise the group's id decides through Equals.
        /// ProductGroup must be set.
        /// </summary>
        internal bool IsIdSameAs(object otherId)
        {
            if (this.ProductGroup.Id == null)
            {
                return otherId == null;
            }
            else
            {
                return this.ProductGroup.Id.Equals(otherId);
            }
        }

        /// <summary>
        /// True only when the subtree holds at least one product. A group that contains only empty
        /// subgroups reports false.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return Products.Any();
            }
        }

        public override PosItem Item
        {
            get
            {
                return this.ProductGroup;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                // Assigning the current value does nothing: no notification and no propagation.
                if (value != _isChecked)
                {
                    this._isChecked = value;

                    OnPropertyChanged(nameof(IsChecked));

                    // Propagate is checked to child groups
                    foreach (var group in this.Groups)
                    {
                        SetIsChecked(group as ProductGroupViewModel, _isChecked);
                    }
                }
            }
        }

        /// <summary>
        /// Base disposal runs first. The handler is removed before the children are disposed, and
        /// Items is known to be non-null inside this branch.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            if (_items != null)
            {
                _items.CollectionChanged -= OnItemsCollectionChanged;

                foreach (var item in Items)
                {
                    item.Dispose();
                }
            }
        }
    }
}
