/*
 * Hosts the product management screen as a plugin: a user control whose routed commands open a
 * side flyout holding a product or product-group editor. The editor's change event returns the
 * result, which is applied to the ProductsViewModel before the flyout is hidden. When the flyout
 * collapses, the editor's handlers are detached, its own view model is disposed and IsEditing is
 * cleared. The control also drags a selected grid row onto a group in the tree, prints or exports
 * a report filtered by the selected group, and runs guided tours whose shown state is cached in
 * static fields and stored as application properties. Close releases the bindings and disposes the
 * view model.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Presentation.Controls;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Products.Views
{
    [AccessKey("Management.Products")]
    public partial class Default : UserControl, IManagementPlugin
    {
        /// <summary>
        /// One logger for the declaring type, shared by every instance.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Resolved from the container on each access rather than cached.
        /// </summary>
        private IApplicationService ApplicationService
        {
            get { return BrinevexContainer.Resolve<IApplicationService>(); }
        }

        /// <summary>
        /// Vector path returned by the Icon property; it is static, so all instances share one
        /// geometry.
        /// </summary>
        private static Geometry icon = Geometry.Parse("M11.602 21.564l-1.368 1.436-10.234-10.258v-7.742h2v6.891l9.602 9.673zm12.398-8.454l-9.027 9.027-10.973-11.123v-9.014h8.877l11.123 11.11zm-14.263-5.374c.684-.684.682-1.791-.001-2.475-.684-.684-1.791-.684-2.475 0s-.684 1.791 0 2.475 1.793.684 2.476 0zm4.421 6.848l-3.535-3.537-.707.707 3.535 3.537.707-.707zm2.828 0l-4.949-4.951-.707.707 4.949 4.951.707-.707zm1.415-1.416l-4.95-4.949-.707.707 4.95 4.949.707-.707z");

        /// <summary>
        /// Runs before any instance exists, so the shared icon is frozen before it is handed out;
        /// frozen WPF objects are read-only and can be read from any thread.
        /// </summary>
        static Default()
        {
            icon.Freeze();
        }

        /// <summary>
        /// Routed commands owned by this type; the constructor binds each of them to its handlers.
        /// </summary>
        public static RoutedCommand AddGroup { get; } = new RoutedCommand(nameof(AddGroup), typeof(Default));
        public static RoutedCommand EditGroup { get; } = new RoutedCommand(nameof(EditGroup), typeof(Default));
        public static RoutedCommand CopyProduct { get; } = new RoutedCommand(nameof(CopyProduct), typeof(Default));

        /// <summary>
        /// Set by Close so that the next flyout collapse detaches OnFlyoutCollapsed from the
        /// flyout.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Widths written to FlyoutSize before the group editor (400) or product editor (550) is
        /// shown.
        /// </summary>
        const double PRODUCT_GROUP_FLYOUT_SIZE = 400;
        const double PRODUCT_FLYOUT_SIZE = 550;
        /// <summary>
        /// Null means the general tour state has not yet been read from application properties;
        /// being static, the cached answer holds for every instance for the life of the process.
        /// </summary>
        private static bool? isGuidedTourExecuted;
        /// <summary>
        /// Static cache for the add-product tour; once true, ShouldRunGuidedTour answers without
        /// calling any service.
        /// </summary>
        private static bool isAddProductGuidedTourExecuted = false;

        /// <summary>
        /// Yields null when DataContext is not a ProductsViewModel; the handlers dereference it
        /// without checking, so the data context must be set before commands are queried.
        /// </summary>
        private ProductsViewModel ViewModel
        {
            get { return DataContext as ProductsViewModel; }
        }

        public Default()
        {
            InitializeComponent();

            // DisplayName is a get-only property, so this is its only assignment.
            DisplayName = TranslationService.GetTranslation("Management.Products");

            // New, Refresh, Print and AddGroup share CanAdd and are disabled while the flyout is
            // open or items are loading; Edit and CopyProduct additionally need a product row
            // selected.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew, this.CanAdd));
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh, this.CanAdd));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint, this.CanAdd));
            this.CommandBindings.Add(new CommandBinding(AddGroup, OnAddGroup, this.CanAdd));
            this.CommandBindings.Add(new CommandBinding(EditGroup, OnEditGroup, this.OnCanEditGroup));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            this.CommandBindings.Add(new CommandBinding(CopyProduct, OnCopy, CanEdit));

            // Drives the busy cursor while the grid builds its row containers.
            this.dgProducts.ItemContainerGenerator.StatusChanged += OnDataGridItemContainerGeneratorStatusChanged;

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached at once because Loaded fires again each time the control is re-added to the
            // visual tree; the setup below must run only once.
            this.Loaded -= OnLoaded;

            // Deferred to ApplicationIdle so it runs after pending layout and rendering work; the
            // tour needs its target button laid out.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.view.Flyout.Collapsed += OnFlyoutCollapsed;

                if (ShouldRunGuidedTour())
                {
                    AddGuidedTour();
                }
            }), DispatcherPriority.ApplicationIdle);

        }

        private void OnDataGridItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Wait cursor while containers are being generated, arrow once the status reaches
            // ContainersGenerated.
            this.Cursor = dgProducts.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated ? Cursors.Arrow : Cursors.Wait;
        }

        /// <summary>
        /// Builds a one-step tour pointing at the add button. The first item of the
        /// ProductContextMenu resource is its alternate target. The tour is added to ContentGrid so
        /// it overlays the screen.
        /// </summary>
        private void AddGuidedTour()
        {
            GuidedTour guide = new GuidedTour();
            guide.Context = "GuidedTour.Management.Products.Add";
            guide.Closed += OnTourClosed;

            // Assumes the resource exists and that its first item is a MenuItem; otherwise the
            // cast yields null.
            MenuItem menuItem = (Resources["ProductContextMenu"] as ContextMenu).Items[0] as MenuItem;

            guide.Items = new GuidedTourItem[]
            {
                new GuidedTourItem()
                {
                    Title = TranslationService.GetTranslation("Management.Products.Guide.Add.Title"),
                    Content = TranslationService.GetTranslation("Management.Products.Guide.Add.Content"),
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Target = this.btnAddProduct,
                    AlternateTargets = new MenuItem[] { menuItem }
                }
            };

            ContentGrid.Children.Add(guide);
        }

        /// <summary>
        /// Records completion both in memory and as the application property "…Products.Add";
        /// ShouldRunGuidedTour only tests whether the property is non-null, so the value "1" is not
        /// inspected.
        /// </summary>
        private void OnTourClosed(object sender, RoutedEventArgs e)
        {
            isAddProductGuidedTourExecuted = true;

            ApplicationService.AddProperty(new ApplicationProperty("GuidedTour.Management.Products.Add", "1"));
        }

        private void CanAdd(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                !this.view.Flyout.IsOpen &&
                !ViewModel.IsLoadingItems;
        }

        /// <summary>
        /// The type test also rejects null, and it excludes group rows, which the grid lists
        /// alongside products.
        /// </summary>
        private void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                !this.view.Flyout.IsOpen &&
                !ViewModel.IsLoadingItems &&
                ViewModel.SelectedItem != null &&
                ViewModel.SelectedItem is ProductViewModel;
        }

        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            EditSelectedProduct();
        }

        /// <summary>
        /// Reloads the product by id from the facade instead of passing the row's Product object to
        /// the editor. The cast requires the selected item to be a ProductViewModel; CanEdit and
        /// EditOrSelect keep group rows away from it.
        /// </summary>
        private void EditSelectedProduct()
        {
            Product product = Singleton<ProductFacade>.Instance.GetProduct(((ProductViewModel)ViewModel.SelectedItem).Product.Id);

            OpenProductView(product, ViewModel.SelectedItem.ParentGroup, EditMode.Edit);
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            // Requires a selected group; the new product starts inside it.
            Product product = new Product { Group = ViewModel.SelectedGroup.ProductGroup };

            // A failure while filling defaults is only logged; the editor still opens with
            // whatever fields were set before the exception.
            try
            {
                product.Code = Singleton<ProductFacade>.Instance.GetNextCode();
                product.IsTaxInclusivePrice = ApplicationData.Instance.UseTaxInclusiveSalesPrice;

                // Fetched once and matched against the configured default tax ids. For example,
                // defaults {1, 5} with existing taxes {1, 2} give a TaxList holding only the tax
                // with Id 1.
                IEnumerable<Tax> taxes = Singleton<ProductFacade>.Instance.GetTaxes();

                // Use only default taxes that still exist
                product.Taxes = new TaxList(Configuration<Config>.Instance.DefaultTaxes.Where(x => taxes.Any(t => t.Id.Equals(x))).Select(x => new Tax { Id = x }));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            
            OpenProductView(product, ViewModel.SelectedGroup, EditMode.New);
        }

        private void OpenProductView(Product product, ProductGroupViewModel group, Pos.Core.EditMode mode)
        {
            // A new editor instance on each call, so every flyout session has its own subscription
            // to ProductChanged.
            IProductView view = BrinevexContainer.GetInstance<IProductView>();

            view.ParentGroup = group;
            view.ProductGroups = ViewModel.GetProductGroupsViewModels();
            view.Product = product;
            view.EditMode = mode;
            this.view.FlyoutSize = PRODUCT_FLYOUT_SIZE;
            // An existing product (non-null Id) gets the formatted edit title. A new product, or a
            // copy whose Id OnCopy cleared, gets the New title.
            string title = product.Id != null ? String.Format(TranslationService.GetTranslation("Management.Products.Product.Edit"), view.Product.Name) : TranslationService.GetTranslation("Management.Products.New");

            // Removed again in OnProductChanged or in OnFlyoutCollapsed, whichever runs first;
            // removing a handler that is no longer attached does nothing.
            view.ProductChanged += OnProductChanged;

            ShowFlyout(view, title);
        }

        /// <summary>
        /// Detaches first so the editor cannot deliver a second result to this control.
        /// </summary>
        private void OnProductChanged(object sender, ProductChangedEventArgs e)
        {
            ((IProductView)sender).ProductChanged -= OnProductChanged;

            // A canceled edit leaves the view model untouched; New adds the product to the chosen
            // group and any other mode updates it in place.
            if (!e.IsCanceled)
            {
                if (e.EditMode == Pos.Core.EditMode.New)
                {
                    ViewModel.AddProduct(e.Product, e.ProductGroupViewModel);
                }
                else
                {
                    ViewModel.EditProduct(e.Product, e.ProductGroupViewModel);
                }
            }

            // The flyout field, not the editor; it is hidden whether the edit was saved or
            // canceled.
            view.Flyout.Hide();
        }

        /// <summary>
        /// Opens the group editor for a fresh ProductGroup. EditMode is not set here, so the
        /// editor's own default applies.
        /// </summary>
        private void OnAddGroup(object sender, ExecutedRoutedEventArgs e)
        {
            IProductGroupView view = BrinevexContainer.GetInstance<IProductGroupView>();

            var productGroup = new ProductGroup();

            view.Group = productGroup;
            view.ProductGroups = ViewModel.GetProductGroupsViewModels();
            // The currently selected group is offered as the parent, so the new group is proposed
            // as its child.
            view.ParentGroup = ViewModel.SelectedGroup;
            this.view.FlyoutSize = PRODUCT_GROUP_FLYOUT_SIZE;
            string title = productGroup.Id != null ? String.Format(TranslationService.GetTranslation("Management.Products.Group.Edit.Title"), productGroup.Name) : TranslationService.GetTranslation("Management.Products.Group.New");

            view.ProductGroupChanged += OnProductGroupChanged;

            ShowFlyout(view, title);
        }

        /// <summary>
        /// Only groups already saved (non-null Id) can be edited; no selection also disables it.
        /// Unlike CanAdd, the flyout state is not checked.
        /// </summary>
        private void OnCanEditGroup(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModel.SelectedGroup?.ProductGroup?.Id != null;
        }

        private void OnEditGroup(object sender, ExecutedRoutedEventArgs e)
        {
            IProductGroupView view = BrinevexContainer.GetInstance<IProductGroupView>();

            // The editor works on a clone, and the tree's group changes only through UpdateGroup
            // once the edit is saved.
            view.Group = ViewModel.SelectedGroup.ProductGroup.Clone() as ProductGroup;
            view.ProductGroups = ViewModel.GetProductGroupsViewModels();
            // The parent of the selected group, so the group keeps its current place unless the
            // editor changes it.
            view.ParentGroup = ViewModel.SelectedGroup.ParentGroup;

            view.EditMode = Pos.Core.EditMode.Edit;
            this.view.FlyoutSize = PRODUCT_GROUP_FLYOUT_SIZE;
            string title = String.Format(TranslationService.GetTranslation("Management.Products.Group.Edit.Title"), ViewModel.SelectedGroup.Name);

            view.ProductGroupChanged += OnProductGroupChanged;

            ShowFlyout(view, title);
        }

        /// <summary>
        /// Same flow as OnProductChanged: detach, apply unless canceled (add for New, update
        /// otherwise), then hide.
        /// </summary>
        private void OnProductGroupChanged(object sender, ProductGroupChangedEventArgs e)
        {
            ((IProductGroupView)sender).ProductGroupChanged -= OnProductGroupChanged;

            if (!e.IsCanceled)
            {
                if (e.EditMode == Pos.Core.EditMode.New)
                {
                    ViewModel.AddGroup(e.ProductGroup, e.ParentGroup);
                }
                else
                {
                    ViewModel.UpdateGroup(e.ProductGroup, e.ParentGroup);
                }
            }

            view.Flyout.Hide();
        }

        private void OnSelectedGroupChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tree's selection drives the view model's current group.
            ViewModel.SelectedGroup = e.NewValue as ProductGroupViewModel;

            // Scroll selected item to view
            var container = (sender as TreeView).ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem) as TreeViewItem;

            // A TreeView's own generator only creates containers for top-level items, so a nested
            // selection returns null here and nothing is scrolled.
            container?.BringIntoView();
        }

        private void ShowFlyout(object content, string title)
        {
            this.view.FlyoutTitle = title;
            this.view.FlyoutContent = content;
            this.view.Flyout.Show();

            // Set on every show and cleared in OnFlyoutCollapsed.
            ViewModel.IsEditing = true;
        }

        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            IPrintService printService = BrinevexContainer.Resolve<IPrintService>();

            // The report is filtered by the selected group's item id; DBNull.Value is sent when
            // there is no group or no id.
            PrintPayload payload = new PrintPayload
            {
                FileName = ReportFileHelper.GetLocalFileName("Products", TranslationService.IsRightToLeft),
                Parameters = new Dictionary<string, object>()
                    {
                        { "ProductGroupId", ViewModel.SelectedGroup?.Item?.Id ?? DBNull.Value }
                    }
            };

            printService.Print(payload);
        }

        /// <summary>
        /// Builds the same payload as OnPrint but with Destination set to the chosen path and calls
        /// Export; unlike printing, failures here are logged and shown to the user as an error
        /// notification.
        /// </summary>
        private void OnSavePdf(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = "pdf",
                FileName = DisplayName,
                Filter = "PDF Files (*.pdf)|*.pdf|All files (*.*)|*.*"
            };

            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed a path, continues.
            if (dlg.ShowDialog() == true)
            {

                try
                {
                    IPrintService printService = BrinevexContainer.Resolve<IPrintService>();

                    PrintPayload payload = new PrintPayload
                    {
                        FileName = ReportFileHelper.GetLocalFileName("Products", TranslationService.IsRightToLeft),
                        Parameters = new Dictionary<string, object>()
                        {
                            { "ProductGroupId", ViewModel.SelectedGroup?.Item?.Id ?? DBNull.Value }
                        }
                    };
                    payload.Destination = dlg.FileName;
                    printService.Export(payload);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    this.ViewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
                }
            }
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.OnRefresh();
        }

        private void OnDataGridRowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Execute is called directly with a null parameter, so any checks belong to the
                // Delete command itself.
                ViewModel.Delete.Execute(null);
            }
        }

        private void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click on a row that is already selected counts; other buttons and
            // unselected rows are ignored.
            if (e.ChangedButton == MouseButton.Left && sender is DataGridRow && ((DataGridRow)sender).IsSelected)
            {
                EditOrSelect();
            }
        }

        void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var itemsControl = sender as Selector;
            var dataGrid = itemsControl as DataGrid;

            if (dataGrid != null)
            {
                if (itemsControl.SelectedItem != null)
                {
                    // Scrolls the new selection into view when it has a valid index.
                    if (dataGrid.SelectedIndex >= 0)
                    {
                        dataGrid.ScrollIntoView(itemsControl.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// On a group row, double-click navigates into that group; on a product row, it opens the
        /// product editor.
        /// </summary>
        private void EditOrSelect()
        {
            if (ViewModel.SelectedItem == null)
            {
                return;
            }

            if (ViewModel.SelectedItem is ProductGroupViewModel)
            {
                // The current group is expanded before the switch so the tree shows the child
                // being entered; this requires a non-null SelectedGroup.
                ViewModel.SelectedGroup.IsExpanded = true;
                ViewModel.SelectedGroup = (ProductGroupViewModel)ViewModel.SelectedItem;
                return;
            }

            EditSelectedProduct();
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // After Close has run, this collapse is the last one, so the handler removes itself
            // from the flyout.
            if (isClosing)
            {
                this.view.Flyout.Collapsed -= OnFlyoutCollapsed;
            }

            // Unsubscribe from events
            if (((Flyout)sender).Content is FrameworkElement element)
            {
                if (element is IProductView view)
                {
                    view.ProductChanged -= OnProductChanged;
                }
                else if (element is IProductGroupView groupView)
                {
                    groupView.ProductGroupChanged -= OnProductGroupChanged;
                }

                // Disposes the editor's view model only when it has its own, never this control's
                // shared ProductsViewModel.
                if (element.DataContext != null && element.DataContext != this.DataContext && element.DataContext is ViewModelBase)
                {
                    (element.DataContext as ViewModelBase).Dispose();
                }
            }

            ViewModel.IsEditing = false;
        }

        private void OnSearchTypeChanged(object sender, RoutedEventArgs e)
        {
            // Focus search box after changing search type
            Keyboard.Focus(this.tbxSearch);
        }

        /// <summary>
        /// Trace: with the flag false and no stored property, existing products set the flag and
        /// return false; no products returns true and leaves the flag false until the tour is
        /// closed. A stored property sets the flag, so the method returns false.
        /// </summary>
        private bool ShouldRunGuidedTour()
        {
            if (!isAddProductGuidedTourExecuted)
            {
                isAddProductGuidedTourExecuted = ApplicationService.GetProperty("GuidedTour.Management.Products.Add") != null;

                if (!isAddProductGuidedTourExecuted)
                {
                    if (BrinevexContainer.Resolve<IProductService>().HasProducts())
                    {
                        // Do not run guided tour if products exist, but set to executed
                        isAddProductGuidedTourExecuted = true;

                        return false;
                    }

                    return true;
                }
            }
            
            return !isAddProductGuidedTourExecuted;
        }

        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the product, then clears its Id and assigns a new code so saving creates a
            // new product. For example, "Cola" becomes "Cola - Copy". It opens in New mode in the
            // original's group.
            Product product = Singleton<ProductFacade>.Instance.GetProduct(((ProductViewModel)ViewModel.SelectedItem).Product.Id);
            product.Id = null;
            product.Code = Singleton<ProductFacade>.Instance.GetNextCode();
            product.Name += " - Copy";

            OpenProductView(product, ViewModel.SelectedItem.ParentGroup, EditMode.New);
        }

        /// <summary>
        /// Press position taken relative to the root (GetPosition(null)), the same reference
        /// OnDataGridMouseMove measures against.
        /// </summary>
        Point startPoint = new Point();

        private void OnDataGridPreviewMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// True while DoDragDrop runs; that call blocks until the drop ends, and the flag keeps
        /// mouse moves from starting a second drag.
        /// </summary>
        bool isDragging = false;

        private void OnDataGridMouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging && ViewModel.SelectedItem != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                {
                    // Dragging a Thumb, such as a column resize grip or scrollbar, must not start
                    // a row drag.
                    if (e.OriginalSource is Thumb)
                    {
                        return;
                    }
                    else
                    {
                        // Get the hit result as mouse moves
                        HitTestResult result = VisualTreeHelper.HitTest(sender as DataGrid, e.GetPosition(sender as DataGrid));

                        if (result != null)
                        {
                            // Search for visual parent, that is DataGridRow
                            var item = VisualHelper.GetNearestContainer<DataGridRow>(result.VisualHit);

                            // Start dragging only from a selected row
                            if (item != null && item.IsSelected)
                            {
                                Point mousePos = e.GetPosition(null);

                                // The drag starts only once either axis passes the system
                                // threshold. For example, a press at (100,100) moving to (103,106)
                                // starts it when the vertical threshold is below 6.
                                if (Math.Abs(mousePos.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(mousePos.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                                {
                                    StartDrag(e);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the selected item under the "item" format that OnProductGropsDrop looks for. The
        /// effect is Move for the left button and All for the right. The flag is reset when the
        /// blocking DoDragDrop returns.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            isDragging = true;

            // Initialize the drag & drop operation
            DataObject dragData = new DataObject("item", ViewModel.SelectedItem);

            DragDropEffects effect = DragDropEffects.Move;

            if (e.RightButton == MouseButtonState.Pressed)
            {
                effect = DragDropEffects.All;
            }

            DragDrop.DoDragDrop(e.Source as DependencyObject, dragData, effect);

            isDragging = false;
        }

        /// <summary>
        /// Drop item on product group.
        /// </summary>
        private void OnProductGropsDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("item"))
            {
                ProductViewModel product = e.Data.GetData("item") as ProductViewModel;

                // Marked handled whenever "item" data is present, even if the payload is not a
                // product.
                e.Handled = true;

                if (product != null)
                {
                    // Finds the group under the drop point in the tree; dropping on empty space
                    // gives null and does nothing.
                    var group = VisualHelper.GetItemAtLocation<ProductGroupViewModel>((TreeView)sender, e.GetPosition((TreeView)sender));

                    if (group != null && ViewModel.AddToGroup(group, product))
                    {
                        // After a successful move, command states are re-queried and the grid is
                        // refreshed.
                        CommandManager.InvalidateRequerySuggested();
                        this.dgProducts.Items.Refresh();
                    }
                }
            }
            else
            {
                // Data without the "item" format is refused.
                e.Effects = DragDropEffects.None;
            }
        }

        #region Plugin
        /// <summary>
        /// Fixed value reported to the plugin host.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return 20;
            }
        }

        public string DisplayName
        {
            get;
        }

        public object Icon
        {
            get
            {
                return icon;
            }
        }

        public GuidedTourItem GuidedTourItem => new GuidedTourItem { Title = TranslationService.GetTranslation("Management.Products.Guide.Title"), Content = TranslationService.GetTranslation("Management.Products.Guide.Content") };

        /// <summary>
        /// Never assigned, so it is always null.
        /// </summary>
        public string RunAfter
        {
            get;
        }

        public string Context
        {
            get { return "GuidedTour.Management.Products"; }
        }

        /// <summary>
        /// On the first read with no stored property, the property is stored and true is cached
        /// immediately. That first call still returns true only if products exist, so with no
        /// products it returns false once and true on every later read. With the property already
        /// stored, it returns true.
        /// </summary>
        public bool IsExecuted
        {
            get
            {
                if (!isGuidedTourExecuted.HasValue)
                {
                    isGuidedTourExecuted = ApplicationService.GetProperty("GuidedTour.Management.Products") != null;

                    if (!isGuidedTourExecuted.Value)
                    {
                        ApplicationService.AddProperty(new ApplicationProperty("GuidedTour.Management.Products", "1"));

                        isGuidedTourExecuted = true;

                        if (BrinevexContainer.Resolve<IProductService>().HasProducts())
                        {
                            return true;
                        }

                        return false;
                    }
                }
                
                return isGuidedTourExecuted.Value;
            }
        }

        /// <summary>
        /// Nothing to set up; the constructor and OnLoaded do the wiring.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Marks closing first, so a flyout hidden here lets OnFlyoutCollapsed detach itself.
        /// </summary>
        public void Close()
        {
            isClosing = true;

            // Binding and flyout cleanup is skipped once the dispatcher is shutting down; the view
            // model is disposed in either case.
            if (!Dispatcher.HasShutdownStarted)
            {
                // Clear bindings
                this.ClearCommandAndInputBindings();

                if (this.view.Flyout != null)
                {
                    if (this.view.Flyout.IsOpen)
                    {
                        this.view.Flyout.Hide();
                    }
                    else
                    {
                        // A closed flyout will not collapse again, so the handler is removed here
                        // directly.
                        this.view.Flyout.Collapsed -= OnFlyoutCollapsed;
                    }
                }
            }

            this.ViewModel.Dispose();
        }
        #endregion
    }
}
