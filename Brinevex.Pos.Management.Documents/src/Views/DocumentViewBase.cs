using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Management.Documents.Views.Dialogs;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Documents.Views
{
    /// <summary>
    /// What the document editors share: the document and its view model (the "viewModel" of the
    /// markup), saving, adding an item for a chosen product and editing the selected one in the
    /// flyout, the stock date, the tab header (its number, marked while unsaved) and closing.
    /// </summary>
    public abstract class DocumentViewBase : UserControl, IDocumentView, IDisposable
    {
        private List<IDocumentItemExtraDataHandler> extraDataHandlers;

        protected DocumentViewBase()
        {
            BindCommands();

            Loaded += OnLoaded;
        }

        public event EventHandler<DocumentEventArgs> PrintPreview;

        public event EventHandler<DocumentEventArgs> CreateDocumentReference;

        protected DocumentViewModel ViewModel => TryFindResource("viewModel") as DocumentViewModel ?? DataContext as DocumentViewModel;

        public Document Document => ViewModel?.Document;

        public bool HasChanges => ViewModel.HasChanges;

        /// <summary>
        /// The modules that keep data of their own for each item (IDocumentItemExtraDataHandler).
        /// </summary>
        protected IEnumerable<IDocumentItemExtraDataHandler> ExtraDataHandlers =>
            extraDataHandlers ?? (extraDataHandlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IDocumentItemExtraDataHandler>().ToList());

        protected virtual void BindCommands()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (s, e) => Save(), CanSave));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, (s, e) => RemoveSelectedItem(), (s, e) => e.CanExecute = ViewModel.SelectedItem != null));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.PrintPreview, (s, e) => PrintPreview?.Invoke(this, new DocumentEventArgs(Document)), (s, e) => e.CanExecute = Document?.Id != null));
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            UpdateTabHeader();
        }

        protected virtual void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        protected virtual void OnSaveInternal()
        {
        }

        public bool Save()
        {
            return Save(false);
        }

        /// <summary>
        /// Saves the document; with close, the documents screen closes its tab.
        /// </summary>
        protected bool Save(bool close)
        {
            if (!ViewModel.Save())
            {
                return false;
            }

            OnSaveInternal();
            UpdateTabHeader();
            ChangeCostPrices();

            Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Publish(new DocumentChangedPayload { Document = Document, IsDoneEditing = close });

            return true;
        }

        /// <summary>
        /// After a purchase, the products bought at another cost get it: at once when the
        /// documents' settings say so, else for those the user picks.
        /// </summary>
        private void ChangeCostPrices()
        {
            var products = ViewModel.GetChangedCostPrices();

            if (!products.Any())
            {
                return;
            }

            if (Configuration<Config>.Instance.AutoUpdateCostPrice)
            {
                ViewModel.ChangeCostPrices(products);
                return;
            }

            var dialog = new ChangeCostPriceDialog(products);
            EventHandler<ChangeCostPriceEvent> onChange = (s, e) => ViewModel.ChangeCostPrices(e.Products);

            dialog.ChangeCostPrice += onChange;
            ViewModel.ShowDialog(dialog);
            dialog.ChangeCostPrice -= onChange;
        }

        protected abstract void OpenFlyout(IDocumentPropertyEditor content);

        protected abstract IDocumentPropertyEditor GetEditDocumentItemView(DocumentItem item, EditMode mode, Dictionary<string, object> itemExtraData);

        protected virtual Dictionary<string, object> GetExtraDataFor(DocumentItem item)
        {
            return null;
        }

        protected virtual void OnDocumentItemChanged(object sender, DocumentItemChangedEventArgs e)
        {
            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.Add)
                {
                    ViewModel.AddItem(e.Item);
                }
                else
                {
                    ViewModel.UpdateItem(e.Item);
                }

                RefreshItems();
            }
        }

        /// <summary>
        /// Opens the item editor for a new line of the product, priced as the document type asks.
        /// </summary>
        protected void AddNewItem(Product product)
        {
            OpenFlyout(GetEditDocumentItemView(ViewModel.CreateItem(product), EditMode.Add, null));
        }

        protected void OnItemsDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && ViewModel.SelectedItem != null)
            {
                e.Handled = true;

                OpenFlyout(GetEditDocumentItemView((DocumentItem)ViewModel.SelectedItem.Clone(), EditMode.Edit, GetExtraDataFor(ViewModel.SelectedItem)));
            }
        }

        protected void OnDataGridItemsLoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        protected void OnDataGridItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTabHeader();
        }

        protected void OnChangeStockDate(object sender, RoutedEventArgs e)
        {
            var dialog = new StockDateDialog(Document.StockDate)
            {
                Title = TranslationService.GetTranslation("Management.Documents.Document.StockDate")
            };

            EventHandler<StockDateEventArgs> onDateSelected = (s, args) => ViewModel.StockDate = args.Date;

            dialog.DateSelected += onDateSelected;
            ViewModel.ShowDialog(dialog);
            dialog.DateSelected -= onDateSelected;

            UpdateTabHeader();
        }

        /// <summary>
        /// Opens a new document of the same type that refers to this one and copies its items.
        /// </summary>
        protected void OnConvertDocument()
        {
            CreateDocumentReference?.Invoke(this, new DocumentEventArgs(ViewModel.CreateReferenceDocument()));
        }

        /// <summary>
        /// The tab shows the document's number, marked with * while it has unsaved changes.
        /// </summary>
        protected void UpdateTabHeader()
        {
            if (Parent is ClosableTabItem tab && Document != null)
            {
                tab.Header = Document.Number + (ViewModel.HasChanges ? " *" : string.Empty);
            }
        }

        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Unsaved changes are saved, dropped or keep the tab open, as the user answers; the
        /// documents screen disposes the view once its tab closes.
        /// </summary>
        public bool Close()
        {
            if (ViewModel.HasChanges)
            {
                var answer = ViewModel.ShowDialog(string.Format(TranslationService.GetTranslation("Management.Documents.Document.UnsavedChanges.Confirmation"), Document.Number),
                    TranslationService.GetTranslation("Management.Documents.Document.UnsavedChanges"), MessageBoxButton.YesNoCancel, DialogType.Warning);

                if (answer == null || (answer == true && !Save()))
                {
                    return false;
                }
            }

            return true;
        }

        public void Dispose()
        {
            OnDispose();
        }

        private void RemoveSelectedItem()
        {
            ViewModel.RemoveItem(ViewModel.SelectedItem);
            RefreshItems();
        }

        private void RefreshItems()
        {
            (FindName("dgItems") as DataGrid)?.Items.Refresh();
            UpdateTabHeader();
        }
    }
}
