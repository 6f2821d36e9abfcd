/*
 * Edits an inventory count document. Choosing a product in the tree adds a new item for it.
 * Editing an item opens an EditInventoryItemView in the view's flyout, and Save is disabled while
 * that flyout is open. When the editor reports a change, the handler unsubscribes, passes the
 * change to the base class and hides the flyout. OnDispose releases the product tree and the view
 * model.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Management.Documents.Views.Partials;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Documents.Views
{
    /// <summary>
    /// A stock count: the counted quantity of each product at the document's stock date.
    /// </summary>
    public partial class InventoryCountView : DocumentViewBase
    {
        public InventoryCountView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the viewModel field exists before
        /// the document is assigned to it.
        /// </summary>
        public InventoryCountView(Document document)
            : this()
        {
            viewModel.Document = document;
        }

        protected override void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save stays disabled while an item editor is open in the flyout, so an unfinished
            // item edit can't be saved with the document.
            e.CanExecute = !View.Flyout.IsOpen;
        }

        protected override void OpenFlyout(IDocumentPropertyEditor content)
        {
            View.FlyoutContent = content;
            View.FlyoutTitle = content.Title;
            View.Flyout.Show();
        }

        protected override IDocumentPropertyEditor GetEditDocumentItemView(DocumentItem item, EditMode mode, Dictionary<string, object> itemExtraData)
        {
            // The flyout title comes from the editor's Title, so the product name set here becomes
            // the flyout heading.
            var view = new EditInventoryItemView(item, mode) { Title = item.Product.Name };

            // The handler is removed again in OnDocumentItemChanged, so each editor is subscribed
            // for only one change.
            view.DocumentItemChanged += OnDocumentItemChanged;

            return view;
        }

        protected override void OnDocumentItemChanged(object sender, DocumentItemChangedEventArgs e)
        {
            ((EditInventoryItemView)sender).DocumentItemChanged -= OnDocumentItemChanged;

            // The base class records the item change before the flyout is hidden.
            base.OnDocumentItemChanged(sender, e);

            View.Flyout.Hide();
        }

        private void OnProductSelected(object sender, RoutedEventArgs e)
        {
            // The product is read again through the facade by the tree's selected Id; if the
            // lookup returns null, no item is added.
            var product = Singleton<ProductFacade>.Instance.GetProduct(productsTreeView.SelectedItem.Id);

            if (product != null)
            {
                AddNewItem(product);
            }
        }

        protected override void OnDispose()
        {
            // The product tree is disposed as well as the view model, because the tree holds a
            // view model of its own.
            productsTreeView.Dispose();
            viewModel.Dispose();
        }
    }
}
