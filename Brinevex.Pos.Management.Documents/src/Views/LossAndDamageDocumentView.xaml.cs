/*
 * A WPF view for editing a loss-and-damage document. Products are added from the product tree or
 * by dropping them on the items grid, and each item is edited in a flyout that hosts an
 * EditLossAndDamageDocumentItemView. On load the view subscribes to changes in the grid's items,
 * and once the application is idle it also subscribes to the flyout's Collapsed event. When the
 * flyout collapses, the editor's handler is detached, the editor's view model is disposed and
 * focus returns to the product search box. OnDispose undoes these subscriptions and disposes the
 * tree view and the view model.
 */
using Brinevex.Pos.Management.Documents.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Management.Documents.Views.Partials;
using Brinevex.Pos.Management.Products.Views.Partials;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using Keyboard = System.Windows.Input.Keyboard;

namespace Brinevex.Pos.Management.Documents.Views
{
    public partial class LossAndDamageDocumentView : DocumentViewBase
    {
        public LossAndDamageDocumentView()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so viewModel
        /// exists before Document is assigned.
        /// </summary>
        public LossAndDamageDocumentView(Document document)
            : this()
        {
            this.viewModel.Document = document;
        }

        protected override void OnSaveInternal()
        {
            // The guided-tour finished event is published only when the save button does not have
            // focus and the session flag for the add-document tour is true.
            if (!this.btnSave.IsFocused && Session.Get<bool>("GuidedTour.Management.Documents.Add"))
            {
                this.RaiseSaveDocumentTourFinishedEvent();
            }
        }

        private void RaiseSaveDocumentTourFinishedEvent()
        {
            EventAggregator.Instance.GetEvent<GuidedTourFinishedEvent>().Publish(new GuidedTourPayload("GuidedTour.Management.Documents.Add"));
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // OnDispose fetches this same default view to remove the handler.
            var view = CollectionViewSource.GetDefaultView(this.dgItems.Items);
            view.CollectionChanged += this.OnDataGridItemsCollectionChanged;

            // Listen to flyout content closing, to restore focus
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This subscription runs at ApplicationIdle priority, after pending layout and
                // input work, and OnDispose removes it.
                this.View.Flyout.Collapsed += OnFlyoutCollapsed;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        protected override void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is disabled while the item editor flyout is open.
            e.CanExecute = !this.View.Flyout.IsOpen;
        }

        protected override void OpenFlyout(IDocumentPropertyEditor content)
        {
            this.View.FlyoutContent = content;
            this.View.FlyoutTitle = content.Title;

            this.View.Flyout.Show();
        }

        protected override IDocumentPropertyEditor GetEditDocumentItemView(DocumentItem item, EditMode mode, Dictionary<string, object> itemExtraData)
        {
            // Each call creates a new editor titled with the product name. Its DocumentItemChanged
            // handler is removed in RemoveFlyoutContentListeners.
            var view = new Partials.EditLossAndDamageDocumentItemView(item, mode)
            {
                Title = item.Product.Name
            };

            view.DocumentItemChanged += this.OnDocumentItemChanged;

            return view;
        }

        protected override void OnDocumentItemChanged(object sender, DocumentItemChangedEventArgs e)
        {
            base.OnDocumentItemChanged(sender, e);

            // The flyout closes and the grid regains keyboard focus for both committed and
            // canceled edits. Scrolling to the selection and refreshing the tab header happen only
            // when the edit was not canceled.
            this.View.Flyout.Hide();
            this.dgItems.Focus();

            Keyboard.Focus(this.dgItems);

            if (!e.IsCanceled)
            {
                if (this.viewModel.SelectedItem != null)
                {
                    this.dgItems.ScrollIntoView(this.viewModel.SelectedItem);
                }

                this.UpdateTabHeader();
            }
        }

        private void OnProductSelected(object sender, RoutedEventArgs e)
        {
            // The product is fetched again by the tree selection's Id. A null result shows a
            // warning instead of adding an item.
            var product = Singleton<ProductFacade>.Instance.GetProduct(this.productsTreeView.SelectedItem.Id);

            if (product != null)
            {
                this.AddNewItem(product);
            }
            else
            {
                this.viewModel.ShowNotification(TranslationService.GetTranslation("Management.Documents.Document.Items.Missing"), NotificationMessageType.Warning);
            }
        }

        private void OnItemsGridDrop(object sender, DragEventArgs e)
        {
            // Only data stored under the "item" format that casts to Product is added, and other
            // drops are ignored.
            if (e.Data.GetDataPresent("item"))
            {
                var dropped = e.Data.GetData("item") as Product;

                if (dropped != null)
                {
                    this.AddNewItem(dropped);
                }
            }
        }

        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            // Focus moves to the search box at ContextIdle priority, after the collapse has been
            // processed.
            this.RemoveFlyoutContentListeners((sender as Flyout).Content as FrameworkElement);

            this.Dispatcher.BeginInvoke(new Action(() => { this.productsTreeView.FocusSearchBox(); }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void RemoveFlyoutContentListeners(FrameworkElement content)
        {
            if (content != null)
            {
                (content as EditLossAndDamageDocumentItemView).DocumentItemChanged -= this.OnDocumentItemChanged;

                // The editor's DataContext is disposed only when it differs from this view's own
                // DataContext, so the shared document view model survives.
                if (content.DataContext != null && content.DataContext != this.DataContext)
                {
                    if (content.DataContext is ViewModelBase)
                    {
                        (content.DataContext as ViewModelBase).Dispose();
                    }
                }
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Flyout cleanup is skipped during dispatcher shutdown or when there is no flyout.
            // Listeners are removed only if the flyout is still open, because collapsing has
            // already removed them otherwise.
            if (!this.Dispatcher.HasShutdownStarted && this.View.Flyout != null)
            {
                if (this.View.Flyout.IsOpen)
                {
                    this.RemoveFlyoutContentListeners(this.View.Flyout.Content as FrameworkElement);
                }

                this.View.Flyout.Collapsed -= this.OnFlyoutCollapsed;
            }

            var view = CollectionViewSource.GetDefaultView(this.dgItems.Items);
            view.CollectionChanged -= this.OnDataGridItemsCollectionChanged;

            this.productsTreeView.ProductSelected -= this.OnProductSelected;
            this.dgItems.Drop -= OnItemsGridDrop;

            // The tree view and view model are disposed last, after every handler that refers to
            // them has been detached.
            this.productsTreeView.Dispose();
            this.viewModel.Dispose();
        }
    }
}
