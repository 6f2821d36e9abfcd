/*
 * Hosts the price-list management screen as a management plugin. It wires routed commands to
 * handlers that check the view model and the content decorator's IsContentEnabled flag. Editors
 * open either as modal wizards or as content in the host view's shared flyout. Flyout editors
 * report back through PriceListChanged or PricesChanged: each handler detaches itself, applies the
 * result to the view model and hides the flyout. The flyout's Collapsed handler then removes
 * leftover listeners and disposes the editor's view model. Printing and PDF/Excel export build the
 * same payload from the selected price list and product group, and export runs on a background
 * worker.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.PriceLists.Management.ViewModels;
using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;
using Microsoft.Win32;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.PriceLists.Services;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Products.ViewModels;
using System.ComponentModel;
using System.Windows.Threading;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Presentation.Controls;
using Brinevex.Pos.Management.Core;

namespace Brinevex.Pos.PriceLists.Management.Views
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    [AccessKey("Management.PriceLists")]
    public partial class Default : UserControl, IManagementPlugin
    {
        #region Fields

        /// <summary>
        /// Shared by all instances; records print and export failures before they are shown as
        /// notifications.
        /// </summary>
        private readonly static ILogger logger = LoggerFactory.GetLogger<Default>();
        /// <summary>
        /// Path data parsed once for the type and handed to the plugin host through Icon.
        /// </summary>
        private static Geometry _icon = Geometry.Parse("M4 6v16h20v-16h-20zm10 13c-2.761 0-5-2.239-5-5s2.239-5 5-5 5 2.239 5 5-2.239 5-5 5zm.292-2.114v.614h-.584v-.582c-.603-.01-1.229-.154-1.75-.424l.266-.958c.558.216 1.3.445 1.881.315.671-.152.809-.842.068-1.175-.543-.251-2.205-.469-2.205-1.891 0-.795.605-1.508 1.74-1.663v-.622h.584v.593c.422.011.896.085 1.426.246l-.212.96c-.448-.156-.943-.3-1.425-.27-.868.051-.946.803-.339 1.118.998.469 2.301.818 2.301 2.068.001 1.002-.784 1.537-1.751 1.671zm6.708-12.886h-19v15h-2v-17h21v2z");

        /// <summary>
        /// Values assigned to View.FlyoutSize: the first for the price list editor, the second for
        /// the per-product prices editor.
        /// </summary>
        private const double PRICELIST_FLYOUT_SIZE = 400;
        private const double PRODUCT_PRICES_FLYOUT_SIZE = 550;

        #endregion

        static Default()
        {
            // Freezing makes the Geometry read-only and usable across threads, so every instance
            // can return the same object.
            _icon.Freeze();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Default"/> class.
        /// </summary>
        public Default()
        {
            // Must run first, because the named elements used below (PriceListGrid and the rest)
            // are assigned by InitializeComponent.
            InitializeComponent();

            // Each binding pairs a routed command with its handler and, where given, a CanExecute
            // check; most checks require contentDecorator.IsContentEnabled, so those commands are
            // disabled while the content is disabled.
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew, CanAddNewPriceList));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanEdit));
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, OnEdit, CanEdit));
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.CopyPriceList, OnCopyPriceList, CanCopyPriceList));
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.EditPrices, OnEditPrices, CanUsePricesWizard));
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.ProductPrices, OnEditProductPrices, CanEditProductPrices));
            // CopyMarkup shares CanEditProductPrices, so it is enabled whenever the grid has a
            // current row and content is enabled.
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.CopyMarkup, OnCopyMarkup, CanEditProductPrices));
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.ResetPrice, OnResetPrice, CanDeletePrice));
            CommandBindings.Add(new CommandBinding(CustomPriceListCommands.ResetAllPrices, OnResetAllPrices, CanDeleteAllPrices));


            // Like Refresh, Print has no CanExecute handler, so it stays enabled regardless of
            // IsContentEnabled.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint));

            // Drives the wait cursor shown while the grid is generating row containers.
            PriceListGrid.ItemContainerGenerator.StatusChanged += OnDataGridItemContainerGeneratorStatusChanged;

            // OnLoaded performs deferred setup and then detaches itself.
            Loaded += OnLoaded;
        }

        void OnResetPrice(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is expected to be a PriceListItemViewModel; anything else
            // arrives as null.
            this.viewModel.ResetPriceFor(e.Parameter as PriceListItemViewModel);
        }

        void OnResetAllPrices(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.ResetAllPricesFor(e.Parameter as PriceListItemViewModel);
        }

        void OnCopyMarkup(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.CopyMarkupFrom(e.Parameter as PriceListItemViewModel);
        }

        void CanCopyPriceList(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying needs a selected price list in addition to enabled content.
            e.CanExecute = this.contentDecorator.IsContentEnabled && this.viewModel.SelectedItem != null;
        }

        void OnDataGridItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // ContainersGenerated is the only status that restores the arrow; NotStarted,
            // GeneratingContainers and Error all show the wait cursor.
            this.Cursor = PriceListGrid.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ?
               Cursors.Arrow :
               Cursors.Wait;
        }

        void OnEditProductPrices(object sender, ExecutedRoutedEventArgs e)
        {
            // Relies on CanEditProductPrices having ensured that CurrentPriceListItem is not null.
            this.ShowPricesView(this.viewModel.CurrentPriceListItem.Item);
        }

        void CanEditProductPrices(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.contentDecorator.IsContentEnabled && this.viewModel.CurrentPriceListItem != null;
        }

        void CanDeletePrice(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resetting a price also requires the current row's Item to have an Id; rows whose
            // Item or Item.Id is null cannot be reset.
            e.CanExecute = this.contentDecorator.IsContentEnabled && this.viewModel.CurrentPriceListItem != null && this.viewModel.CurrentPriceListItem?.Item?.Id != null;
        }

        void CanDeleteAllPrices(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when PriceLists holds at least two entries: with 1 list it is disabled,
            // with 2 it is enabled.
            e.CanExecute = this.contentDecorator.IsContentEnabled && this.viewModel.PriceLists.Count > 1;
        }

        void CanAddNewPriceList(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = contentDecorator.IsContentEnabled;
        }

        void CanUsePricesWizard(object sender, CanExecuteRoutedEventArgs e)
        {
            // With content disabled, the wizard is still allowed for a selected list whose
            // PriceList.Id is null; lists that have an Id need IsContentEnabled.
            e.CanExecute = this.viewModel.SelectedItem != null && (this.contentDecorator.IsContentEnabled || this.viewModel.SelectedItem.PriceList.Id == null);
        }

        void OnCopyPriceList(object sender, ExecutedRoutedEventArgs e)
        {
            // Copying reuses the prices wizard in Add mode, so OnWizardComplete adds the resulting
            // list instead of refreshing the selection.
            this.ShowPricesWizard(EditMode.Add);
        }

        void OnEditPrices(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowPricesWizard(EditMode.Edit);
        }

        void ShowPricesWizard(EditMode mode)
        {
            this.Cursor = Cursors.Wait;

            // Takes the PriceList of the list box's selected PriceListViewModel; owning the dialog
            // by the main window keeps it above that window.
            var view = new PriceListWizard((this.priceListsListBox.SelectedItem as PriceListViewModel).PriceList, mode) { Owner = Application.Current.MainWindow };
            view.Complete += this.OnWizardComplete;
            // ShowDialog blocks until the wizard closes, so any Complete raised while it is open
            // reaches OnWizardComplete before the handler is detached.
            view.ShowDialog();
            view.Complete -= this.OnWizardComplete;

            this.Cursor = Cursors.Arrow;
        }

        void OnWizardComplete(object sender, PriceListChangedEventArgs e)
        {
            // A canceled wizard changes nothing. Add mode adds the new list to the view model,
            // while Edit mode only reloads the selected item.
            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.Add)
                {
                    this.viewModel.Add(e.PriceList);
                }
                else
                {
                    this.viewModel.RefreshSelectedItem();
                }
            }
        }

        void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.Delete();

            // Scrolls to whatever the list box has selected after the view model's Delete.
            this.priceListsListBox.ScrollIntoView(this.priceListsListBox.SelectedItem);
        }

        void CanEdit(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing and deleting both need enabled content and a selected list with a non-null
            // Id, which excludes any entry whose Id is null.
            e.CanExecute = this.contentDecorator.IsContentEnabled
                            && this.viewModel.SelectedItem?.PriceList?.Id != null;
        }


        private void OnEdit(object sender, ExecutedRoutedEventArgs e)
        {
            // CanEdit guarantees that SelectedItem and its PriceList Id are present here.
            ShowPriceListView(this.viewModel.SelectedItem.PriceList);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached on the first run, so a later Loaded does not subscribe to Collapsed again.
            Loaded -= OnLoaded;

            // Deferred until the dispatcher is idle, after pending loading work has run; the view
            // model receives a one-time copy of IsContentEnabled.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                View.Flyout.Collapsed += this.OnFlyoutCollapsed;

                this.viewModel.IsContentEnabled = this.contentDecorator.IsContentEnabled;
            }), DispatcherPriority.ApplicationIdle);
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // Cleanup for the flyout's current editor runs when the flyout collapses.
            RemoveFlyoutEventListeners(sender as Flyout);
        }

        void RemoveFlyoutEventListeners(Flyout flyout)
        {
            // Removing the handler again does no harm when the editor's own handler has already
            // detached it, because removing an unsubscribed delegate has no effect; the editor's
            // DataContext is then disposed when it is a ViewModelBase.
            if (flyout != null && flyout.Content != null)
            {
                if (flyout.Content is PriceListView)
                {
                    (flyout.Content as PriceListView).PriceListChanged -= this.OnPriceListChanged;
                }
                else if (flyout.Content is ProductPricesView)
                {
                    (flyout.Content as ProductPricesView).PricesChanged -= this.OnPricesChanged;
                }

                (flyout.Content as FrameworkElement)?.DataContext.As<ViewModelBase>()?.Dispose();
            }
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            // With no argument, a new empty PriceList is edited in Add mode.
            ShowPriceListView();
        }


        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.Refresh();
        }

        private void ShowPriceListView(PriceList priceList = null)
        {
            // An existing list is reloaded from IPriceListService by Id, so the editor gets the
            // service's version, not the instance held by the list box.
            if (priceList == null)
            {
                priceList = new PriceList();
            }
            else
            {
                priceList = BrinevexContainer.Resolve<IPriceListService>().GetPriceList(priceList.Id);
            }

            // EditMode follows from the Id: null means Add, anything else means Edit.
            var view = new PriceListView()
            {
                PriceList = priceList,
                EditMode = priceList.Id == null ? EditMode.Add : EditMode.Edit
            };
            view.PriceListChanged += OnPriceListChanged;

            // The Edit title is a format string filled with the list's name.
            string title = priceList.Id == null ? TranslationService.GetTranslation("PriceLists.New") : string.Format(TranslationService.GetTranslation("PriceLists.Edit"), priceList.Name);

            // The flyout is shared by all editors; its content, title and size are replaced before
            // each Show.
            this.View.FlyoutContent = view;
            this.View.FlyoutTitle = title;
            this.View.FlyoutSize = PRICELIST_FLYOUT_SIZE;
            this.View.Flyout.Show();
        }

        void OnPriceListChanged(object sender, PriceListChangedEventArgs e)
        {
            (sender as PriceListView).PriceListChanged -= OnPriceListChanged;

            // The handler has already detached itself from the sender, so later events from this
            // editor are ignored; a cancel skips the view-model update but still hides the flyout.
            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.Add)
                {
                    this.viewModel.Add(e.PriceList);
                    // Brings the newly added list into view, using the list box selection as it
                    // stands after Add.
                    this.priceListsListBox.ScrollIntoView(this.priceListsListBox.SelectedItem);
                }
                else
                {
                    this.viewModel.Update(e.PriceList);
                    // Items.Refresh redraws the grid so its rows reflect the updated list.
                    this.PriceListGrid.Items.Refresh();
                }
            }

            this.View.Flyout.Hide();
        }

        PrintPayload GetPrintPayload()
        {
            // A selected list without an Id uses the ProductsPriceList report and any other uses
            // PriceList; the local file name also depends on right-to-left layout.
            var fileName = this.viewModel.SelectedItem.PriceList.Id != null ? "PriceList" : "ProductsPriceList";
            // Id may be null; ProductGroupId falls back to DBNull.Value when no group item is
            // selected; ProductGroupName uses the translated all-groups text when the selected
            // group's ProductGroup Id is null.
            return new PrintPayload
            {
                FileName = ReportFileHelper.GetLocalFileName($"PriceLists\\{fileName}", TranslationService.IsRightToLeft),
                Parameters = new Dictionary<string, object>
                {
                    { "Id", this.viewModel.SelectedItem?.PriceList?.Id },
                    { "ProductGroupId", this.viewModel.SelectedGroup?.Item?.Id ?? DBNull.Value },
                    { "ProductGroupName",   this.viewModel.SelectedGroup?.ProductGroup?.Id == null ? TranslationService.GetTranslation("PriceLists.Reports.ProductGroup.All") : this.viewModel.SelectedGroup?.Name}
                }
            };
        }

        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Print failures are logged and shown as an error notification instead of leaving
                // the command handler.
                BrinevexContainer.Resolve<IPrintService>().Print(this.GetPrintPayload());
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                viewModel.ShowNotification(exc.Message, NotificationMessageType.Error);
            }
        }

        void OnSavePdf(object sender, RoutedEventArgs e)
        {
            this.Export(ExportType.PDF);
        }

        void OnSaveExcel(object sender, RoutedEventArgs e)
        {
            this.Export(ExportType.Excel);
        }

        /// <summary>
        /// Exports items to file.
        /// </summary>
        void Export(ExportType exportType = ExportType.PDF)
        {
            // Suggests DisplayName as the file name and picks the extension and filter from
            // exportType.
            var dialog = new SaveFileDialog
            {
                FileName = this.DisplayName,
                DefaultExt = exportType == ExportType.PDF ? "pdf" : "xlsx",
                Filter = exportType == ExportType.PDF ? "PDF Files (*.pdf)|*.pdf|All files (*.*)|*.*" : "Excel Files (*.xlsx)|*.xlsx|All files (*.*)|*.*"
            };

            // ShowDialog returns true only when the user confirms; false or null skips the export.
            if (dialog.ShowDialog() == true)
            {
                this.Cursor = Cursors.Wait;

                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    // The payload is built and exported on the worker thread; Excel exports set
                    // ExportDataOnly, PDF exports do not.
                    worker.DoWork += delegate
                    {
                        var data = this.GetPrintPayload();
                        data.Destination = dialog.FileName;
                        data.ExportType = exportType;
                        data.ExportDataOnly = exportType == ExportType.Excel;

                        BrinevexContainer.Resolve<IPrintService>().Export(data);
                    };
                    // RunWorkerCompleted is raised on the UI thread that started the worker, so
                    // the cursor and notifications can be updated here.
                    worker.RunWorkerCompleted += (s, args) =>
                    {
                        this.Cursor = Cursors.Arrow;

                        // An exception thrown in DoWork arrives in args.Error and is reported the
                        // same way as a print failure.
                        if (args.Error != null)
                        {
                            logger.Error(args.Error);
                            viewModel.ShowNotification(args.Error.Message, NotificationMessageType.Error);
                        }
                        else
                        {
                            viewModel.ShowNotification(string.Format(TranslationService.GetTranslation("PriceLists.Export.Completed"), dialog.FileName), NotificationMessageType.Info);
                        }
                    };
                    worker.RunWorkerAsync();
                }
            }
        }

        #region IDefaultPlugin

        /// <summary>
        /// Gets the icon for the view.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public object Icon
        {
            // Always returns the same frozen Geometry instance.
            get { return _icon; }
        }

        /// <summary>
        /// Gets plugin display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; } = TranslationService.GetTranslation("PriceLists");

        /// <summary>
        /// Gets display index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int DisplayIndex => 30;

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Releases the bindings added in the constructor, then disposes the page's view model.
            this.ClearCommandAndInputBindings();
            viewModel.Dispose();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
        }
        #endregion

        void OnPriceListsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking opens the editor only while content is enabled, and never for the
            // DefaultPriceListViewModel entry.
            if (contentDecorator.IsContentEnabled)
            {
                // Walks up from the clicked element to its ListBoxItem; clicks outside an item
                // give null and are ignored.
                var item = VisualHelper.GetNearestContainer<ListBoxItem>(e.OriginalSource as DependencyObject);

                if (item != null && !(typeof(DefaultPriceListViewModel).IsInstanceOfType(item.DataContext)))
                {
                    ShowPriceListView((item.DataContext as PriceListViewModel).PriceList);
                }
            }
        }

        void OnCurrentCellChanged(object sender, EventArgs e)
        {
            // UnsetValue means there is no current cell, in which case CurrentPriceListItem keeps
            // its previous value.
            if (((sender as DataGrid).CurrentCell.Item != DependencyProperty.UnsetValue))
            {
                viewModel.CurrentPriceListItem = (sender as DataGrid).CurrentCell.Item as PriceListItemViewModel;
            }
        }

        void OnDataGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.contentDecorator.IsContentEnabled && e.ChangedButton == MouseButton.Left)
            {
                // Only double-clicks on read-only columns open the product prices editor.
                if (PriceListGrid.CurrentCell.Column.IsReadOnly)
                {
                    var item = ((sender as DataGridRow).DataContext as PriceListItemViewModel).Item;
                    this.ShowPricesView(item);
                }
            }
        }

        private void ShowPricesView(PriceListItem item)
        {
            // The wait cursor covers the creation of the ProductPricesView for the row's product.
            this.Cursor = Cursors.Wait;
                        
            var view = new ProductPricesView(item.Product);
            view.PricesChanged += OnPricesChanged;

            this.View.FlyoutContent = view;
            this.View.FlyoutTitle = string.Format(TranslationService.GetTranslation("PriceLists.ProductPrices.Title"), item.Product.Name);
            this.View.FlyoutSize = PRODUCT_PRICES_FLYOUT_SIZE;
            this.View.Flyout.Show();

            this.Cursor = Cursors.Arrow;
        }

        void OnPricesChanged(object sender, PricesChangedEventArgs e)
        {
            (sender as ProductPricesView).PricesChanged -= OnPricesChanged;

            // A cancel leaves the grid untouched; otherwise the items reported by the editor are
            // passed to RefreshPricesFor.
            if (!e.IsCanceled)
            {
                this.viewModel.RefreshPricesFor(e.Items);                
            }

            // Hidden in both cases; the Collapsed handler then disposes the editor's view model.
            this.View.Flyout.Hide();
        }

        /// <summary>
        /// Because of the "as" cast, a selection that is not a ProductGroupViewModel sets
        /// SelectedGroup to null.
        /// </summary>
        void OnSelectedGroupChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Use this event instead of value binding to fix
            // shifting treeview when selecting an item.
            this.viewModel.SelectedGroup = ((TreeView)sender).SelectedItem as ProductGroupViewModel;

            // When using arrow key down, selected item is not brought into view
            ((TreeView)sender).ItemContainerGenerator.ContainerFromItem(((TreeView)sender).SelectedItem)
                              .As<TreeViewItem>()?.BringIntoView();
        }

        void OnSearchTypeChanged(object sender, RoutedEventArgs e)
        {
            // Returns keyboard focus to the search box after the search type changes.
            Keyboard.Focus(this.tbxSearch);
        }
    }
}
