/*
 * Builds and holds the product-group tree shown by management screens. The tree has a root node
 * named from a translation, and every group below it is wrapped in a ProductGroupViewModel that
 * knows its parent and a slash-separated path. LoadItems rebuilds the whole tree into
 * ProductGroups. The virtual GetRootGroup, OnGroupCreated and OnSelectedGroupChanged hooks let
 * subclasses change where the root comes from and what each node receives. The constructor loads
 * at once unless AutoLoadItems is overridden to false, OnRefresh reloads unless a load is running,
 * and GetCheckedGroups walks the finished tree for the ticked groups.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// Base view model for product groups.
    /// </summary>
    /// <seealso cref="Brinevex.Pos.Management.ViewModels.ManagementViewModelBase" />
    public class ProductGroupsProviderViewModelBase : ManagementViewModelBase
    {
        private ObservableCollection<ProductGroupViewModel> _productGroups;
        private ProductGroupViewModel _selectedGroup;
        private bool _isLoadingInProgress;

        public ObservableCollection<ProductGroupViewModel> ProductGroups
        {
            get
            {
                return this._productGroups;
            }
            set
            {
                this._productGroups = value;

                this.OnPropertyChanged("ProductGroups");
            }
        }

        public ProductGroupViewModel SelectedGroup
        {
            get { return this._selectedGroup; }
            set
            {
                // Only a real change notifies the view, runs the OnSelectedGroupChanged hook and
                // then marks the new group selected. The previously selected group's IsSelected is
                // not cleared here.
                if (this._selectedGroup != value)
                {
                    this._selectedGroup = value;
                    this.OnPropertyChanged("SelectedGroup");

                    this.OnSelectedGroupChanged();

                    if (this._selectedGroup != null)
                    {
                        this._selectedGroup.IsSelected = true;
                    }
                }
            }
        }

        public bool IsLoadingInProgress
        {
            get { return this._isLoadingInProgress; }
            set
            {
                this._isLoadingInProgress = value;
                this.OnPropertyChanged("IsLoadingInProgress");
            }
        }

        /// <summary>
        /// This is read inside the base constructor, so an override must not depend on state set in
        /// the subclass's constructor body.
        /// </summary>
        protected virtual bool AutoLoadItems => true;

        public ProductGroupsProviderViewModelBase()
        {
            // LoadItems and the hooks it calls are virtual and run here, before the subclass's
            // constructor body. Overrides therefore see only the values set by field initializers.
            if (AutoLoadItems)
            {
                LoadItems();
            }
        }

        protected virtual void LoadItems()
        {
            // The flag stays set for the whole load; OnRefresh checks it so that a second load is
            // not started.
            this.IsLoadingInProgress = true;

            var rootGroup = this.GetRootGroup();

            // Adds the groups found among the root's own items, on top of any children
            // GetRootGroup has already placed under it.
            foreach (var item in this.GetChildGroups(rootGroup))
            {
                rootGroup.Items.Add(item);
            }

            // Called for the root only after all its descendants have been built and hooked, so
            // OnGroupCreated runs bottom-up.
            OnGroupCreated(rootGroup);

            // The tree is exposed as a one-element collection holding the root, and it replaces
            // any previous tree.
            this.ProductGroups = new ObservableCollection<ProductGroupViewModel>(new[] { rootGroup });

            this.IsLoadingInProgress = false;
        }

        protected virtual ProductGroupViewModel GetRootGroup()
        {
            // The root wraps a new local ProductGroup with no id, named from the translation. That
            // name also starts every path in the tree.
            var name = TranslationService.GetTranslation("Management.Products.Groups.Root");

            var rootProductGroup = new ProductGroup
            {
                Name = name
            };

            var rootGroup = new ProductGroupViewModel(rootProductGroup)
            {
                IsSelected = true,
                IsExpanded = true,
                Path = name
            };

            // Each group from the facade becomes a direct child of the root with the path
            // "<root>/<group name>". Its subgroups are built recursively before OnGroupCreated
            // runs for it.
            foreach (var group in Singleton<ProductFacade>.Instance.GetProductGroups())
            {
                var groupViewModel = new ProductGroupViewModel(group)
                {
                    ParentGroup = rootGroup,
                    Path = rootGroup.Path + "/" + group.Name
                };

                foreach (var childItem in GetChildGroups(groupViewModel))
                {
                    groupViewModel.Items.Add(childItem);
                }

                OnGroupCreated(groupViewModel);

                rootGroup.Items.Add(groupViewModel);
            }

            return rootGroup;
        }

        protected virtual void OnGroupCreated(ProductGroupViewModel group)
        {

        }

        protected virtual void OnSelectedGroupChanged()
        {

        }

        /// <summary>
        /// Recursive and lazy: nothing is built until the result is enumerated. For each item of
        /// the parent that is a group, it builds the child's whole subtree, calls OnGroupCreated
        /// and then yields the child. A group "Soft" under "Drinks" thus gets the path
        /// "&lt;root&gt;/Drinks/Soft".
        /// </summary>
        private IEnumerable<ProductEntityViewModelBase> GetChildGroups(ProductGroupViewModel parent)
        {
            foreach (ProductGroup group in parent.ProductGroup.Items.Where(x => x.IsGroup))
            {
                var viewModel = new ProductGroupViewModel(group)
                {
                    ParentGroup = parent,
                    Path = parent.Path + "/" + group.Name
                };

                foreach (var item in GetChildGroups(viewModel))
                {
                    viewModel.Items.Add(item);
                }

                OnGroupCreated(viewModel);

                yield return viewModel;
            }
        }

        protected override void OnDisposing()
        {
            // Only the top-level nodes are disposed here. The collection is then dropped before
            // the base class finishes disposal.
            if (this._productGroups != null)
            {
                foreach (var item in _productGroups)
                {
                    item.Dispose();
                }
            }

            this._productGroups = null;

            base.OnDisposing();
        }

        /// <summary>
        /// Reloads data.
        /// </summary>
        public virtual void OnRefresh()
        {
            if (!this.IsLoadingInProgress)
            {
                this.LoadItems();
            }
        }

        /// <summary>
        /// Gets all checked product groups.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ProductGroup> GetCheckedGroups()
        {
            // Depth-first pre-order: a checked group is yielded before any checked groups beneath
            // it, and the checked descendants of an unchecked group are still returned.
            // Enumerating while ProductGroups is null throws NullReferenceException.
            foreach (var group in this.ProductGroups)
            {
                if (group.IsChecked)
                {
                    yield return group.ProductGroup;
                }

                foreach (var childGroup in GetCheckedGroups(group))
                {
                    yield return childGroup;
                }
            }
        }


        /// <summary>
        /// Recursive helper that applies the same check to each entry of the node's Groups
        /// collection and to their descendants.
        /// </summary>
        private IEnumerable<ProductGroup> GetCheckedGroups(ProductGroupViewModel group)
        {
            foreach (ProductGroupViewModel childGroup in group.Groups)
            {
                if (childGroup.IsChecked)
                {
                    yield return childGroup.ProductGroup;
                }

                foreach (var item in GetCheckedGroups(childGroup))
                {
                    yield return item;
                }
            }
        }
    }
}
