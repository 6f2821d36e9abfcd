/*
 * Drives the product management screen. It keeps the group tree from the base provider, a flat
 * list of all groups, and an Items collection showing either the selected group's products or the
 * search matches. A synthetic search group is inserted into the tree while the search text is
 * non-empty. Add, edit, move and delete operations first call the product service or facade, then
 * mirror the change in the in-memory tree and Items, notify the user and publish change events.
 * Export picks a plugin directly or through a selection dialog, import and sort open separate
 * views, and a completed import triggers a full refresh.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products.Views;
using Brinevex.Pos.Management.Products.Views.Dialogs;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    /// <summary>
    /// View model for the <see cref="ProductsView"/> view.
    /// </summary>
    public class ProductsViewModel : ProductItemsProviderViewModelBase 
    {
        /// <summary>
        /// Text from the search box. When it is non-empty, the search group is shown.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// True while SearchViewModel is in ProductGroups. It stops the search group from being
        /// added twice.
        /// </summary>
        private bool searchInProgress;        
        private ProductSearchType _productSearchType;

        public RelayCommand ClearSearch { get; set; }

        public RelayCommand Delete { get; set; }

        public RelayCommand DeleteProductGroup { get; set; }
        
        public RelayCommand Import { get; set; }

        public RelayCommand Export { get; set; }

        public RelayCommand PrintPriceTags { get; set; }

        public RelayCommand Sort { get; set; }

        public RelayCommand InitializePluginCommand { get; set; }

        /// <summary>
        /// Synthetic group that holds search matches. It is in the tree only during a search and is
        /// compared by reference to tell search results apart from real groups.
        /// </summary>
        private SearchResultViewModel SearchViewModel { get; set; } = new SearchResultViewModel();

        /// <summary>
        /// Flat list of real groups, filled by OnGroupCreated and AddGroup and pruned by
        /// RemoveGroupFromList, so lookups do not need to walk the tree.
        /// </summary>
        protected List<ProductGroupViewModel> _productGroupsList = new List<ProductGroupViewModel>();

        /// <summary>
        /// What the item list shows: either the selected group's products or the current search
        /// matches.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProductEntityViewModelBase> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<ProductEntityViewModelBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductsViewModel" /> class.
        /// </summary>
        public ProductsViewModel()
        {
            // In the designer no commands, settings or event subscription are set up.
            if (!IsInDesignMode)
            {
                BindCommands();

                ProductSearchType = ApplicationData.Instance.ProductSearchType;

                // Paired with the Unsubscribe call in OnDisposing. A completed import leads to
                // OnRefresh.
                EventAggregator.Instance.GetEvent<ImportCompleteEvent>().Subscribe(OnImportComplete);                
            }
        }
        private void BindCommands()
        {
            ClearSearch = new RelayCommand(x =>
            {
                // Goes through the SearchText setter, which removes the search group from the
                // tree.
                SearchText = string.Empty;
            });   

            // Can execute only when no edit is open and an item is selected.
            Delete = new RelayCommand((x) =>
            {                
                OnDelete();

            }, x => !IsEditing && SelectedItem != null);

            // Can execute only when the selected group wraps a stored ProductGroup that has an Id.
            DeleteProductGroup = new RelayCommand(x =>
            {
                OnDeleteGroup();

            }, x => SelectedGroup?.ProductGroup?.Id != null);

            Import = new RelayCommand(x =>
            {
                OnImport();

            });

            Export = new RelayCommand(x =>
            {
                OnExport();
            });  
            
            PrintPriceTags = new RelayCommand(x =>
            {
                OnPrintPriceTags();
            });
            
            // The command parameter must be an IPlugin, because it is cast directly.
            InitializePluginCommand = new RelayCommand((plugin) =>
            {
                ((IPlugin)plugin).Initialize();
            });

            Sort = new RelayCommand(x => OnSort());
        }

        private void OnPrintPriceTags()
        {
            EventAggregator.Instance.GetEvent<DialogViewEvent>()
                .Publish(new DialogViewPayload()
                {
                    Content = new ProductPriceTags(),
                    Title = TranslationService.GetTranslation("Management.Products.PriceTags")
                });
        }

        private void OnDeleteGroup()
        {            
            // A null dialog result, such as closing without an answer, is treated as No.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("Management.Products.Group.Delete.Confirmation"), SelectedGroup.Name),
                TranslationService.GetTranslation("Management.Products.Group.Delete.Title"),
                MessageBoxButton.YesNo,
                DialogType.Question) ?? false)
            {
                try
                {
                    var group = SelectedGroup.ProductGroup;

                    // The service delete comes first. If it throws, the tree is left untouched and
                    // only an error is shown.
                    BrinevexContainer.Resolve<IProductService>().Delete(group);

                    // Removes the group and all of its subgroups from the flat list before
                    // detaching the group from its parent.
                    RemoveGroupFromList(SelectedGroup);

                    SelectedGroup.ParentGroup.Items.Remove(SelectedGroup);

                    ViewModelBase.OnRestartRequired(true);

                    EventAggregator.Instance.GetEvent<ProductGroupChangedEvent>().Publish(new ProductGroupChangedPayload()
                    {
                        ProductGroup = group,
                        EditMode = EditMode.Deleted
                    });
                }
                catch (DataViolationException)
                {                    
                    // A data violation gets its own message. Any other exception is logged and
                    // shown with its message.
                    ShowNotification(TranslationService.GetTranslation("Management.Products.Group.Delete.Error.DataViolation"), NotificationMessageType.Error);
                }
                catch (Exception e)
                {
                    logger.Error(e);

                    ShowNotification(string.Format(TranslationService.GetTranslation("Management.Products.Group.Delete.Error"), e.Message), NotificationMessageType.Error);
                }
            }
        }

        private void RemoveGroupFromList(ProductGroupViewModel group)
        {
            ProductGroupsList.Remove(group);

            // Depth-first walk that casts only the child items whose Item.IsGroup is true.
            foreach (ProductGroupViewModel g in group.Items.Where(x=>x.Item.IsGroup).Cast<ProductGroupViewModel>())
            {
                RemoveGroupFromList(g);
            }
        }

        public void AddGroup(ProductGroup productGroup, ProductGroupViewModel parent)
        {            
            // The new group becomes a selected child of the parent, and the parent is expanded so
            // the group is visible.
            var group = new ProductGroupViewModel(productGroup);           
            parent.Items.Add(group);

            parent.IsExpanded = true;
            group.ParentGroup = parent;
            // For example, a parent path "Products" and a group name "Drinks" give
            // "Products/Drinks".
            group.Path = parent.Path + "/" + group.Name;

            group.IsSelected = true;
            SelectedGroup = group;

            ProductGroupsList.Add(group);

            NotifyGroupChanged();
        }

        public void UpdateGroup(ProductGroup productGroup, ProductGroupViewModel parent)
        {
            // Assumes the edited group is SelectedGroup. Its model is swapped before the parents
            // are compared.
            SelectedGroup.ProductGroup = productGroup;

            var group = SelectedGroup;

            // check if parent has been changed
            if (SelectedGroup.ParentGroup != parent)
            {
                // The group is moved between parents only when the parent actually changed.
                group.ParentGroup.Items.Remove(SelectedGroup);

                parent.Items.Add(group);
            }

            parent.IsExpanded = true;
            group.ParentGroup = parent;
            // The path is always rebuilt from the new parent, because the name may have changed
            // too.
            group.Path = parent.Path + "/" + group.Name;

            group.IsSelected = true;
            SelectedGroup = group;

            NotifyGroupChanged();
        }

        private void NotifyGroupChanged()
        {            
            ShowNotification(TranslationService.GetTranslation("Management.Products.Group.Saved"), NotificationMessageType.Success);

            // Lets bindings re-evaluate the empty state, the items and the selection after the
            // tree changed.
            OnPropertyChanged(() => IsGroupEmpty);
            OnPropertyChanged(() => Items);             
            OnPropertyChanged(() => SelectedGroup);
        }

        private void OnDelete()
        {
            bool? result = null;

            // Only products ask for confirmation. For any other selection, result stays null and
            // nothing is deleted.
            if(SelectedItem is ProductViewModel)
            {
                result = ShowDialog(string.Format(TranslationService.GetTranslation("Management.Products.Product.Delete.Confirmation"), SelectedItem.Name),
                    TranslationService.GetTranslation("Management.Products.Product.Delete"),
                    MessageBoxButton.YesNo,
                    DialogType.Question);
            }            

            if (result??false)
            {
                DeleteSelectedProduct();
            }
        }

        /// <summary>
        /// Returns true when groupToFind is the given group or any descendant reachable through
        /// Groups, searched depth first. For example, with the root selected and Drinks as its
        /// child, looking for Drinks returns true.
        /// </summary>
        private bool IsGroupSelected(ProductEntityViewModelBase group, ProductGroupViewModel groupToFind)
        {
            // if groups are equal, return true
            if(group == groupToFind)
            {
                return true;
            }

            // check groups' children
            foreach(ProductEntityViewModelBase child in ((ProductGroupViewModel)group).Groups)
            {
                // if any of the children equals to given group, return true
                if(IsGroupSelected(child, groupToFind))
                {
                    return true;
                }
            }

            return false;
        }       

        /// <summary>
        /// Search products
        /// </summary>
        /// <param name="value"></param>
        private void SearchProducts(string value)
        {
            // Both collections are cleared so that the search group and Items hold the same
            // matches.
            SearchViewModel.Items.Clear();
            this.Items.Clear();

            // The search always starts from the first top-level group, ProductGroups[0], and walks
            // everything beneath it.
            foreach (var product in FindMatchesBySelectedType(value, this.ProductGroups[0]))
            {
                SearchViewModel.Items.Add(product);
                this.Items.Add(product);
            }

            OnPropertyChanged(()=>SelectedGroup);
            OnPropertyChanged(() => IsGroupEmpty);
            OnPropertyChanged(() => IsSearchResultEmpty);
        }

        /// <summary>
        /// Find matches by selected type
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="viewModel">The view model.</param>
        /// <returns>IEnumerable&lt;ProductEntityViewModelBase&gt;.</returns>
        private IEnumerable<ProductEntityViewModelBase> FindMatchesBySelectedType(string searchText, ProductEntityViewModelBase viewModel)
        {
            // Lazy recursive walk. A product yields itself when IsMatch succeeds for the current
            // search type, and a group with items recurses into them in order, so matches come out
            // in tree order.
            if (viewModel is ProductViewModel && ((ProductViewModel)viewModel).Product.IsMatch(searchText, this.ProductSearchType))
            {
                yield return viewModel;
            }
            if (viewModel is ProductGroupViewModel && ((ProductGroupViewModel)viewModel).HasItems) { foreach (var item in ((ProductGroupViewModel)viewModel).Items) { foreach (var match in FindMatchesBySelectedType(searchText, item)) { yield return match; } } }
        }

        /// <summary>
        /// Called when import is activated.
        /// </summary>
        private void OnImport()
        {
            // Hides the on-screen keyboard before the import view opens.
            ToggleKeyboard(false);

            var importView = BrinevexContainer.GetInstance<IImportProducts>();

            OpenView(TranslationService.GetTranslation("Management.Products.Import"), importView);
        }
        
        /// <summary>
        /// Called when export is activated.
        /// </summary>
        private void OnExport()
        {
            // Plugins are ordered by DisplayIndex. This query is re-evaluated by each of Any,
            // Count and First below.
            var plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IExportPlugin>().OrderBy(x => ((IExportPlugin)x).DisplayIndex);

            ExportProductsResult result = null;

            // if there's no available export plugins
            if (!plugins.Any())
            {
                // With no plugins, only a warning is shown.
                ShowNotification(TranslationService.GetTranslation("Management.Products.Export.NoServices"), NotificationMessageType.Warning);

                return;
            }   
            
            // if there's only 1 export plugin, execute it
            if(plugins.Count() == 1)
            {
                // With exactly one plugin, it runs directly without a dialog.
                var exportPlugin = plugins.First();

                result = exportPlugin.Export();

                OnExportCompleted(result);

                return;
            }

            // if there's more than 1 plugin, need to display all available options to user

            var dialog = new ExportSelectionDialog();
            // With several plugins, the user picks one in a modal dialog.
            dialog.Items = plugins;

            EventHandler<ProductExportSelectedEventArgs> dialog_Selected = (sender, e) =>
            {
                // The chosen export runs later on the dispatcher at ApplicationIdle priority, not
                // inside the selection event.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    result = e.ExportInstance.Export();

                    OnExportCompleted(result);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            };

            dialog.Selected += dialog_Selected;

            EventAggregator.Instance.GetEvent<Pos.Common.Events.ModalDialogEvent>().Publish(new Pos.Common.Events.ModalDialogPayload(dialog));

            // The handler is attached only while Publish is running.
            dialog.Selected -= dialog_Selected;

        }

        private void OnExportCompleted(ExportProductsResult result)
        {
            // Null or canceled results show nothing. A completed export shows success, one with
            // errors shows the plugin's message or the default text, and any other result shows
            // nothing.
            if (result != null )
            {
                if (!result.IsCanceled)
                {
                    if (result.IsCompleted)
                    {
                        ShowNotification(TranslationService.GetTranslation("Management.Products.Export.Success"), NotificationMessageType.Success);
                    }
                    else if (result.HasErrors)
                    {
                        ShowNotification(result.ErrorMessage ?? TranslationService.GetTranslation("Management.Products.Export.Error"), NotificationMessageType.Error);
                    }
                }
            }
        }

        private void LoadGroupItems()
        {
            // IsBusy is set around the rebuild of Items.
            this.IsBusy = true;

            Items.Clear();            

            if(SelectedGroup != null)
            {
                // Only the group's Products are copied into Items.
                foreach (var item in SelectedGroup.Products)
                {
                    // add group items
                    Items.Add(item);
                }
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Gets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;

                OnPropertyChanged(() => SearchText);
                // IsSearchInProgress is derived from the text, so it is re-raised here.
                OnPropertyChanged(() => IsSearchInProgress);

                // if search is valid, search
                if (!string.IsNullOrEmpty(value))
                {
                    // if search is starting, add to tree
                    if (!searchInProgress)
                    {
                        ProductGroups.Add(SearchViewModel);
                    }

                    // The search group is selected before SearchProducts refills Items with the
                    // matches.
                    SelectedGroup = SearchViewModel;

                    searchInProgress = true;

                    SearchProducts(value);
                }
                else
                {
                    searchInProgress = false;
                    // Resetting the flag lets the next non-empty text add the search group again.
                    ProductGroups.Remove(SearchViewModel);
                }
            }
        }

        private void OnImportComplete(bool isComplete)
        {
            if(isComplete)
            {
                OnRefresh();
            }
        }
        
        public bool IsGroupEmpty
        {
            get
            {
                // True only for an empty real group. The search group is excluded because
                // IsSearchResultEmpty covers it.
                return SelectedGroup != null && SelectedGroup != SearchViewModel && !SelectedGroup.HasItems;
            }
        }

        public bool IsSearchResultEmpty
        {
            get
            {
                return SelectedGroup != null && SelectedGroup == SearchViewModel && !SelectedGroup.HasItems;
            }
        }

        public bool IsSearchInProgress => !string.IsNullOrEmpty(SearchText);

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

        protected List<ProductGroupViewModel> ProductGroupsList
        {
            get
            {
                // Recreated on demand if the field is null.
                if(_productGroupsList == null)
                {
                    _productGroupsList = new List<ProductGroupViewModel>();
                }

                return _productGroupsList;
            }
        }


        public bool IsEditing { get; set; }

        /// <summary>
        /// Returns list of ProductGroupViewModel instances.
        /// </summary>
        /// <returns></returns>
        public List<ProductGroupViewModel> GetProductGroupsViewModels()
        {
            // Returns the live list, so callers see later changes.
            return ProductGroupsList;
        }

        public void DeleteSelectedProduct()
        {
            try
            {
                    // delete product
                    BrinevexContainer.Resolve<IProductService>().Delete(((ProductViewModel)SelectedItem).Product);

                    // remove from group when selected group is not search group
                    if (SelectedItem.ParentGroup != SelectedGroup)
                    {
                        SelectedItem.ParentGroup.Items.Remove(SelectedItem);
                    }
                    // remove from tree
                    SelectedGroup.Items.Remove(SelectedItem);
                    // remove from search group
                    SearchViewModel.Items.Remove(SelectedItem);
              
                OnPropertyChanged(() => IsGroupEmpty);
                OnPropertyChanged(() => IsSearchResultEmpty);

                // The product is read before SelectedItem is removed from Items, then published as
                // deleted.
                var product = ((ProductViewModel)SelectedItem).Product;
                Items.Remove(SelectedItem);

                EventAggregator.Instance.GetEvent<ProductChangedEvent>().Publish(new ProductChangedPayload() { EditMode = EditMode.Deleted, Product = product });
            }
            catch(DataViolationException)
            {
                ShowNotification(TranslationService.GetTranslation("Management.Products.Product.Delete.DataViolation"), NotificationMessageType.Error);
            }
            catch(Exception e)
            {
                logger.Error(e);

               ShowNotification(string.Format(TranslationService.GetTranslation("Management.Products.Product.Delete.Error"), e.Message), NotificationMessageType.Error);
            }
        }

        public override void OnRefresh()
        {
            this.IsBusy = true;

            // Cleared before the base rebuild so that groups reported again through OnGroupCreated
            // are not duplicated.
            ProductGroupsList.Clear();

            base.OnRefresh();

            this.IsBusy = false;
        }

        protected override void OnGroupCreated(ProductGroupViewModel group)
        {
            base.OnGroupCreated(group);

            // Every group the base class creates is also recorded in the flat list.
            ProductGroupsList.Add(group);
        }

        protected override void OnSelectedGroupChanged()
        {
            base.OnSelectedGroupChanged();
            // Items are reloaded on each selection change, then both empty flags are re-raised.
            LoadGroupItems();

            OnPropertyChanged(() => IsGroupEmpty);
            OnPropertyChanged(() => IsSearchResultEmpty);
        }

        public void AddProduct(Product product, ProductGroupViewModel productGroupViewModel)
        {
           var viewModel = new ProductViewModel(product);
            viewModel.ParentGroup = productGroupViewModel;

            productGroupViewModel.Items.Add(viewModel);
                                    
            // The product is added to Items and selected only when its group is the selected group
            // or one of its descendants.
            if(IsGroupSelected(SelectedGroup, productGroupViewModel))
            {
                Items.Add(viewModel);
                SelectedItem = viewModel;
            }

            ShowNotification(TranslationService.GetTranslation("Management.Products.Product.Saved.Created"), NotificationMessageType.Success);

            OnPropertyChanged(() => IsGroupEmpty);            
            OnPropertyChanged(() => SelectedGroup);
        }

        public void EditProduct(Product product, ProductGroupViewModel productGroupViewModel)
        {            
            // Edits SelectedItem, which must be a ProductViewModel. It is moved only if the group
            // changed, and assigning Product then refreshes all of its bound properties.
            var viewModel = SelectedItem;            

            // check if parent has been changed
            if (viewModel.ParentGroup != productGroupViewModel)
            {
                viewModel.ParentGroup.Items.Remove(viewModel);
                viewModel.ParentGroup = productGroupViewModel;
                productGroupViewModel.Items.Add(viewModel);
            }

            ((ProductViewModel)viewModel).Product = product;

            ShowNotification(TranslationService.GetTranslation("Management.Products.Product.Saved.Updated"), NotificationMessageType.Success);

            OnPropertyChanged(() => IsGroupEmpty);            
            OnPropertyChanged(() => SelectedGroup);
        }

        internal bool AddToGroup(ProductGroupViewModel group, ProductViewModel product)
        {
            // Returns false without doing anything when the product is already in this group.
            if(product.ParentGroup == group)
            {
                return false;
            }

            try
            {
                // The facade call comes first. If it fails, the error is logged and shown, false
                // is returned, and the tree is unchanged.
                ProductFacade.Instance.SetProductGroup(product.Product, group.ProductGroup);

                product.ParentGroup.Items.Remove(product);
                product.ParentGroup = group;
                group.Items.Add(product);                

                OnPropertyChanged(() => SelectedItem);

                ShowNotification(string.Format(TranslationService.GetTranslation("Management.Products.ChangeGroup"),
                    product.Name, group.Name));

                EventAggregator.Instance.GetEvent<ProductChangedEvent>()
                    .Publish(new ProductChangedPayload()
                    {
                        EditMode = EditMode.Updated,
                        Product = product.Product
                    });

                // Publishes that a restart is required after the product changed group.
                EventAggregator.Instance.GetEvent<RestartRequiredEvent>()
                    .Publish(new RestartRequiredPayload(true));

                return true;
            }
            catch(Exception e)
            {
                logger.Error(e);       
                
                ShowNotification(e.Message, NotificationMessageType.Error);

                return false;
            }
        }

        private void OnSort()
        {
            ToggleKeyboard(false);

            OpenView(TranslationService.GetTranslation("Management.Products.Sort"), new ProductsSorter());
        }
        
        protected override void OnDisposing()
        {
            // Unsubscribes from the import event after base disposal has run.
            base.OnDisposing();

            EventAggregator.Instance.GetEvent<ImportCompleteEvent>().Unsubscribe(OnImportComplete);
        }

        /// <summary>
        /// The logger is named after the declaring type, found through reflection.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
