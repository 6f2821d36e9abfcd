/*
 * Code-behind for a touch point-of-sale page that keeps an order list and a product/navigation
 * grid in step with the view model. The constructor hooks order-collection changes and Escape
 * handling. OnPageLoaded finds the order list's ScrollViewer, reloads the view model, rebuilds the
 * search binding and queues focus to the search box. OnPageUnloaded detaches these handlers and
 * the remaining control handlers. A tap on a grid item runs ItemSelectCommand for products and
 * NavigationCommand for anything else. A right-button release opens a color/image dialog, and its
 * result is copied back onto the item. Focus returns to the search box after Escape, after a clear
 * and when the order empties.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation.Behaviors;
using Brinevex.Pos.Presentation.Controls;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : PosPageBase
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Default()
        {
            this.InitializeComponent();

            (this.lstOrder.Items as INotifyCollectionChanged).CollectionChanged += OnOrderItemsCollectionChanged;

            // Escape sends focus back to the search box; this handler is removed again in
            // OnPageUnloaded.
            this.KeyDown += OnKeyDown;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Element that received the last left-button press; it is compared on release, so a press
        /// that starts on one tile and ends on another does nothing.
        /// </summary>
        private object mouseDownItem;
        /// <summary>
        /// Set in OnPageLoaded and left null if the order list has no ScrollViewer; every use
        /// checks for null first.
        /// </summary>
        private ScrollViewer orderScrollViewer;

        #endregion

        #region Properties



        #endregion

        #region Public Methods

        #endregion

        #region Protected methods   

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            this.orderScrollViewer = this.lstOrder.FindChild<ScrollViewer>();

            if (this.orderScrollViewer != null)
            {
                this.orderScrollViewer.ScrollChanged += this.OnScroll;
            }

            if (this.orderScrollViewer != null && this.lstOrder.Items.Count > 0)
            {
                // The scroll is queued at Loaded priority so it runs after the list's pending
                // layout, showing the last order line.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.orderScrollViewer.ScrollToEnd();

                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }

            this.ViewModel.OnReload();

            // Rebuilds the search box binding from the view model's current search settings.
            this.SetSearchBinding();

            // Once the application is idle, WPF re-evaluates every command's CanExecute, so
            // buttons match the reloaded state.
            Dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            this.FocusSearchBox();
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            (this.lstOrder.Items as INotifyCollectionChanged).CollectionChanged -= this.OnOrderItemsCollectionChanged;
            // Removing a handler by the same method reference detaches it, and removing one that
            // was never added does nothing.
            this.lstProducts.PreviewMouseDown -= this.OnProductListPreviewMouseDown;
            this.gridSplitter.DragCompleted -= this.OnSplitterDragCompleted;
            this.radioButtonSearchTypeBarcode.Checked -= this.OnSearchTypeChanged;
            this.radioButtonSearchTypeCode.Checked -= this.OnSearchTypeChanged;
            this.radioButtonSearchTypeName.Checked -= this.OnSearchTypeChanged;
            this.btnClearSearch.Click -= this.OnSearchCleared;
            this.pageNavigation.IsVisibleChanged -= this.OnPaginationIsVisibleChanged;

            this.ClearCommandAndInputBindings();

            this.KeyDown -= this.OnKeyDown;

            if (this.orderScrollViewer != null)
            {
                this.orderScrollViewer.ScrollChanged -= this.OnScroll;
            }
        }

        protected override void FocusSearchBox()
        {
            // ContextIdle runs this after higher-priority work such as layout. SelectAll makes the
            // next typed or scanned text replace the old text.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.tbSearch.Focus();
                this.tbSearch.SelectAll();

            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        protected override void SelectFirstItem()
        {
            // FirstOrDefault gives null on an empty order, and FocusSelectedListItem then does
            // nothing.
            this.ViewModel.SelectedItem = this.ViewModel.Order.Items.FirstOrDefault();

            this.FocusSelectedListItem();
        }

        protected override void SelectLastItem()
        {
            this.ViewModel.SelectedItem = this.ViewModel.Order.Items.LastOrDefault();

            this.FocusSelectedListItem();
        }

        private void FocusSelectedListItem()
        {
            if (this.ViewModel.SelectedItem != null)
            {
                // ContainerFromItem returns null when no container has been generated for the
                // item, for example when it is virtualized off-screen, and focus is then left
                // unchanged.
                var container = this.lstOrder.ItemContainerGenerator.ContainerFromItem(this.ViewModel.SelectedItem) as ListBoxItem;

                if (container != null)
                {
                    // Sets both logical focus and keyboard focus on the row.
                    container.Focus();
                    Keyboard.Focus(container);
                }
            }
        }

        public override void Activate()
        {
            base.Activate();

            FocusSearchBox();
        }

        #endregion

        #region Event Handlers       

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.FocusSearchBox();
            }
        }

        private void OnOrderItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // SystemIdle is a very low priority, so the scroll runs after the new row has
                    // been laid out and the added item ends up in view.
                    if (e.NewItems != null && this.orderScrollViewer != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.orderScrollViewer.ScrollToEnd();

                        }), System.Windows.Threading.DispatcherPriority.SystemIdle);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:

                    // Only Add and Remove are handled; Reset, Replace and Move changes are
                    // ignored.
                    if (this.lstOrder.Items.IsNullOrEmpty())
                    {
                        // Item was most propably removed from order -> set focus to search row
                        this.FocusSearchBox();
                    }
                    break;
            }
        }

        private void OnItemMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Store mouse sender
            this.mouseDownItem = sender;
        }

        private void OnItemMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (sender != this.mouseDownItem)
            {
                return;  // do nothing if starting and ending sender are not the same
            }

            var item = (sender as FrameworkElement).DataContext as PosItem;

            if (item != null)
            {
                // Products go to ItemSelectCommand. Any other PosItem is treated as navigation and
                // plays a sound only when both sound settings are on.
                if (item is Product)
                {
                    ((MainViewModel)this.DataContext).ItemSelectCommand.Execute(item);
                }
                else
                {
                    if (ApplicationData.Instance.PlaySound && ApplicationData.Instance.SoundOptions.PlayNavigationSound)
                    {
                        this.PlayNavigationSound();
                    }

                    ((MainViewModel)this.DataContext).NavigationCommand.Execute(item);
                }
            }

            // Remove any selection from order
            if (this.lstOrder.SelectedItem != null)
            {
                // Any completed tap on a tile clears the order selection.
                this.lstOrder.SelectedItem = null;
            }
        }

        private void OnItemMouseRightButtonUp(object sender, RoutedEventArgs e)
        {
            // Color editing is blocked while the workflow's current step has this exact name.
            if (((WorkflowViewModel)this.ViewModel).Executor.Current.Name == "Brinevex.Pos.Order.Item")
            {
                return;
            }

            var item = (sender as FrameworkElement).DataContext as PosItem;

            // Navigation tiles cannot be recolored. The dialog is sized to the tapped tile's
            // actual size.
            if (item != null && !(item is NavigationItem))
            {
                var dialog = new ItemColorDialog()
                {
                    Item = item,
                    ItemWidth = (sender as FrameworkElement).ActualWidth,
                    ItemHeight = (sender as FrameworkElement).ActualHeight
                };

                dialog.ColorChanged += this.OnColorDialogColorChanged;

                // The handler is detached as soon as ShowDialog returns, so this page receives
                // only the color changes raised during that call.
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(dialog);

                dialog.ColorChanged -= this.OnColorDialogColorChanged;
            }
        }

        private void OnColorDialogColorChanged(object sender, ItemColorChangedEventArgs e)
        {
            // e.Item is the item from the list, because the dialog edits a clone. Writing onto it
            // and refreshing the product list regenerates the tiles so the new look shows.
            e.Item.Color = e.Color;
            e.Item.Image = e.Image;

            this.lstProducts.Items.Refresh();
        }

        private void OnProductListPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Touching the product grid clears any order selection.
            this.lstOrder.SelectedItem = null;
        }

        private void OnScroll(object sender, ScrollChangedEventArgs e)
        {
            // Only swipe scrolling clears the selection; other scroll changes leave it in place.
            if (this.lstOrder.SelectedItem != null && ItemsControlBehavior.GetIsSwipeScrolling(this.lstOrder))
            {
                this.lstOrder.SelectedItem = null;
            }
        }

        private void OnPaginationIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A visible pager gets a fixed 41-pixel row, while a hidden one lets the row size to
            // its content.
            this.paginationRow.Height = (bool)e.NewValue ? new GridLength(41) : GridLength.Auto;
        }

        private void OnSearchCleared(object sender, RoutedEventArgs e)
        {
            this.FocusSearchBox();
        }

        private void OnSearchTypeChanged(object sender, RoutedEventArgs e)
        {
            this.tbSearch.Focus();

            this.SetSearchBinding();
        }

        private void SetSearchBinding()
        {
            // With name or wildcard search the text updates BarCode on every keystroke. Otherwise
            // the trigger is Explicit, and BarCode changes only when something calls UpdateSource.
            var binding = new Binding("BarCode")
            {
                UpdateSourceTrigger = this.ViewModel.IsSearchByNameEnabled || this.ViewModel.IsWildcardSearchEnabled ?
                    UpdateSourceTrigger.PropertyChanged : UpdateSourceTrigger.Explicit
            };

            this.tbSearch.SetBinding(TextBox.TextProperty, binding);

            // The handler is removed first so repeated calls never attach it twice.
            this.tbSearch.KeyDown -= OnSearchKeyDown;

            if (this.ViewModel.IsWildcardSearchEnabled)
            {
                this.tbSearch.KeyDown += OnSearchKeyDown;
            }
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with a non-empty BarCode runs the lookup. This handler is attached only while
            // wildcard search is enabled.
            if (e.Key == Key.Return && !String.IsNullOrEmpty(this.ViewModel.BarCode))
            {
                this.ViewModel.FindProductByBarcodeOrCode(this.ViewModel.BarCode);
            }
        }

        #endregion
    }
}
