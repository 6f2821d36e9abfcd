/*
 * Code-behind for a document editor that keeps extra data for each item, opens item and payment
 * editors in a shared flyout, and runs a two-step guided tour the first time a document is
 * entered. Editors raise change events that this view subscribes to when it builds them. It
 * unsubscribes when the flyout collapses or the view is disposed, and also disposes the editor's
 * own view model. Extra data is keyed by DocumentItem instance, so an edited item's entry is moved
 * to the replacement instance, and on save it is regrouped per handler and passed to that
 * handler's Save. The session flag "GuidedTour.Management.Documents.Add" drives the tour: the
 * first tour points at the customer box and product tree, and a save tour follows once an item
 * tour reports it has finished.
 */
using Brinevex.Pos.Management.Documents.Helpers;
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Management.Documents.Views.Partials;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brinevex.Pos.Management.Documents.Views
{
    public partial class DocumentView : DocumentViewBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<DocumentView>();

        /// <summary>
        /// Routed commands exposed through the static properties below and bound to their handlers
        /// in BindCommands.
        /// </summary>
        private static readonly RoutedCommand _convertDocumentCommand = new RoutedCommand("CreateReferenceDocument", typeof(DocumentView));
        private static readonly RoutedCommand _editPayment = new RoutedCommand("EditPayment", typeof(DocumentView));

        /// <summary>
        /// Re-entrancy guard: calling Refresh on the payments grid raises CollectionChanged on the
        /// same view, which would otherwise call the handler again without end.
        /// </summary>
        bool isPaymentsGridRefreshing;
        /// <summary>
        /// Ensures the save tour is added at most once, even if the item tour finished event
        /// arrives more than once.
        /// </summary>
        bool isSaveDocumentTourAdded;

        /// <summary>
        /// Holds only the first tour, so OpenFlyout can cancel it; the save tour is kept in a local
        /// variable and is not stored here.
        /// </summary>
        private GuidedTour guidedTour;

        /// <summary>
        /// Outer key is the DocumentItem instance, inner key is a handler's CommonName. For
        /// example, {itemA: {"x": 1}, itemB: {"x": 2, "y": 3}} gives handler "x" the values {itemA:
        /// 1, itemB: 2} on save.
        /// </summary>
        private System.Collections.Generic.Dictionary<DocumentItem, System.Collections.Generic.Dictionary<string, object>> extraData = new System.Collections.Generic.Dictionary<DocumentItem, System.Collections.Generic.Dictionary<string, object>>();

        public static RoutedCommand EditPayment { get { return _editPayment; } }

        public static RoutedCommand ConvertDocument { get { return _convertDocumentCommand; } }

        public DocumentView()
        {
            InitializeComponent();
        }

        public DocumentView(Document document)
            : this()
        {
            this.viewModel.Document = document;
        }

        /// <summary>
        /// Adds the payment and conversion commands after the base bindings, so both sets stay
        /// active on this view.
        /// </summary>
        protected override void BindCommands()
        {
            base.BindCommands();

            this.CommandBindings.Add(new CommandBinding(EditPayment, OnEditPayment, CanEditPayment));
            this.CommandBindings.Add(new CommandBinding(ConvertDocument, OnConvertDocument, CanConvertDocument));
        }

        private void OnConvertDocument(object sender, ExecutedRoutedEventArgs e)
        {
            this.OnConvertDocument();
        }

        private void CanConvertDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            // Conversion is enabled only once the document has an Id; a null Document also yields
            // false through the null-conditional access.
            e.CanExecute = this.Document?.Id != null;
        }

        /// <summary>
        /// Extra data is saved before the tour check. The tour-finished event is raised here only
        /// when the save button does not hold focus and the tour flag is still set.
        /// </summary>
        protected override void OnSaveInternal()
        {
            // Saves extra data
            SaveExtraData();

            if (!btnSave.IsFocused && Session.Get<bool>("GuidedTour.Management.Documents.Add"))
            {
                RaiseSaveDocumentTourFinishedEvent();
            }
        }

        /// <summary>
        /// Groups data by handler rather than by item. Only items still present in Document.Items
        /// are collected, so entries for items no longer in the document are skipped. A handler
        /// with nothing to save is not called. A failure in one handler is logged and shown, and
        /// the loop moves on to the next handler.
        /// </summary>
        private void SaveExtraData()
        {
            if (this.extraData.Any())
            {
                foreach (var item in this.ExtraDataHandlers)
                {
                    try
                    {
                        var dataForHandler = new System.Collections.Generic.Dictionary<DocumentItem, object>();

                        foreach (var documentItem in this.Document.Items)
                        {
                            if (this.extraData.ContainsKey(documentItem) && this.extraData[documentItem].ContainsKey(item.CommonName))
                            {
                                dataForHandler.Add(documentItem, this.extraData[documentItem][item.CommonName]);
                            }
                        }

                        if (dataForHandler.Any())
                        {
                            item.Save(dataForHandler);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Publishes under the base tour name; OnGuidedTourFinished reacts only to the ".Item"
        /// name, so this publication does not add the save tour.
        /// </summary>
        private void RaiseSaveDocumentTourFinishedEvent()
        {
            EventAggregator.Instance
                    .GetEvent<GuidedTourFinishedEvent>()
                    .Publish(new GuidedTourPayload("GuidedTour.Management.Documents.Add"));
        }

        /// <summary>
        /// Both collection subscriptions made here are removed in OnDispose.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            CollectionViewSource.GetDefaultView(dgItems.Items).CollectionChanged += OnDataGridItemsCollectionChanged;
            CollectionViewSource.GetDefaultView(dgPayments.Items).CollectionChanged += OnDataGridPaymentsCollectionChanged;

            productsTreeView.FocusSearchBox();

            cbDiscountApplyRule.SelectionChanged += OnDiscountApplyRuleChanged;

            // The flyout subscription and the tour run at ApplicationIdle priority, which WPF
            // processes after higher-priority work such as layout and rendering.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.View.Flyout.Collapsed += OnFlyoutCollapsed;

                if (Session.Get<bool>("GuidedTour.Management.Documents.Add"))
                {
                    AddGuidedTour();
                }

            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Builds the first tour and places it in ContentGrid. It subscribes to tour-finished
        /// events so the save tour can follow; that subscription is removed in OnDispose.
        /// </summary>
        private void AddGuidedTour()
        {
            this.guidedTour = new GuidedTour
            {
                Context = "GuidedTour.Management.Documents.Add",
            };

            guidedTour.Closed += OnTourClosedOrFinished;

            // Documents whose type has StockDirection.Minus use the "Supplier" texts and all
            // others use "Customer". Both variants target cbCustomer.
            var path = viewModel.Document.DocumentType.StockDirection == StockDirection.Minus ? "Supplier" : "Customer";

            guidedTour.Items = new[]
            {
                new GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add." + path + ".Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add." + path + ".Content"),
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Target = cbCustomer
                },
                new GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Product.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Product.Content"),
                    Placement = GuidedTourItem.ItemPlacement.Bottom,
                    Target = productsTreeView
                }
            };

            this.ContentGrid.Children.Add(this.guidedTour);

            EventAggregator.Instance
                .GetEvent<GuidedTourFinishedEvent>()
                .Subscribe(OnGuidedTourFinished);
        }

        private void OnGuidedTourFinished(GuidedTourPayload obj)
        {
            // Only the item tour's finish event starts the save tour, and only the first such
            // event does so.
            if (!this.isSaveDocumentTourAdded && obj.GuidedTourName == "GuidedTour.Management.Documents.Add.Item")
            {
                this.isSaveDocumentTourAdded = true;

                AddSaveDocumentTour();
            }
        }

        /// <summary>
        /// Targets btnSave, with the two context-menu save entries as alternate targets. Both
        /// closing and finishing this tour end the whole guided tour.
        /// </summary>
        private void AddSaveDocumentTour()
        {
            GuidedTour guidedTour = new GuidedTour
            {
                Context = "GuidedTour.Management.Documents.Add",
            };

            guidedTour.Closed += OnTourClosedOrFinished;
            guidedTour.Finished += OnTourClosedOrFinished;

            guidedTour.Items = new[]
            {
                new GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Save.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Save.Content"),
                    Placement = GuidedTourItem.ItemPlacement.Top,
                    Target = this.btnSave,
                    AlternateTargets = new []{ ctxSaveDocument, ctxSaveDocumentAndClose }
                },
            };

            this.ContentGrid.Children.Add(guidedTour);
        }

        /// <summary>
        /// Clears the session flag so later loads skip the tour, and records completion as an
        /// application property with value "1".
        /// </summary>
        private void OnTourClosedOrFinished(object sender, RoutedEventArgs e)
        {
            // Tour finished
            Session.Set("GuidedTour.Management.Documents.Add", false);

            BrinevexContainer.Resolve<IApplicationService>().AddProperty(new ApplicationProperty("GuidedTour.Management.Documents.Add", "1"));

            // A canceled tour ends the tour state but does not publish the finished event.
            if (!((GuidedTour)sender).IsCanceled)
            {
                RaiseSaveDocumentTourFinishedEvent();
            }
        }

        protected override void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // Saving is blocked while any editor is open in the flyout.
            e.CanExecute = !this.View.Flyout.IsOpen;
        }

        private void OnDataGridPaymentsCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // Skips when the guard is set, so the Refresh below cannot re-enter this handler.
            if (isPaymentsGridRefreshing || dgPayments.Items == null)
            {
                return;
            }

            isPaymentsGridRefreshing = true;
            dgPayments.Items.Refresh();
            isPaymentsGridRefreshing = false;
            UpdateTabHeader();
        }

        private void OnAddPayment(object sender, RoutedEventArgs e)
        {
            // The new payment defaults to what is still unpaid. For example, a total of 100 with
            // payments of 30 and 20 gives 50, and payments of 120 give -20.
            var totalOutstanding = TaxHandlerResolver.GetInstance().GetSummary(Document, Document.Items).Total;

            var view = new EditPaymentView(new Payment(null, totalOutstanding - Document.Payments.Sum(x => x.Amount)),
                EditMode.Add)
            {
                Title = TranslationService.GetTranslation("Invoices.Documents.List.Document.Payments.NewPayment")
            };

            view.PaymentChanged += OnPaymentChanged;

            OpenFlyout(view);
        }

        private void CanEditPayment(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedPayment != null;
        }

        private void OnEditPayment(object sender, ExecutedRoutedEventArgs e)
        {
            EditSelectedPayment();
        }

        private void EditSelectedPayment()
        {
            if (viewModel.SelectedPayment == null)
            {
                return;
            }

            // The editor receives the result of Clone, not the selected payment itself. Changes
            // reach the document only through UpdatePayment when the edit is not canceled.
            var view = new EditPaymentView(viewModel.SelectedPayment.Clone() as Payment, EditMode.Edit)
            {
                Title = viewModel.SelectedPayment.PaymentType.Name
            };

            view.PaymentChanged += OnPaymentChanged;

            OpenFlyout(view);
        }

        /// <summary>
        /// The flyout is hidden whether or not the edit was canceled. Scrolling and the tab header
        /// update happen only for accepted changes.
        /// </summary>
        private void OnPaymentChanged(object sender, PaymentChangedEventArgs e)
        {
            if (!e.IsCanceled)
            {
                if (e.EditMode == EditMode.Edit)
                {
                    viewModel.UpdatePayment(e.Payment);
                }
                else
                {
                    viewModel.AddPayment(e.Payment);
                }
            }

            this.View.Flyout.Hide();

            if (!e.IsCanceled)
            {
                if (viewModel.SelectedPayment != null)
                {
                    dgPayments.ScrollIntoView(this.viewModel.SelectedPayment);
                }

                UpdateTabHeader();
            }
        }

        private void OnPaymentsDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditSelectedPayment();
        }

        #region Items

        /// <summary>
        /// An unfinished first tour is canceled before any editor is shown.
        /// </summary>
        protected override void OpenFlyout(IDocumentPropertyEditor content)
        {
            // Cancel active tour
            if (this.guidedTour != null && !this.guidedTour.IsCompleted)
            {
                this.guidedTour.Cancel();
            }

            this.View.FlyoutContent = content;
            this.View.FlyoutTitle = content.Title;
            this.View.Flyout.Show();
        }

        /// <summary>
        /// Returns the stored inner dictionary itself, or null when the item has no extra data.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, object> GetExtraDataFor(DocumentItem item)
        {
            if (this.extraData.ContainsKey(item))
            {
                return this.extraData[item];
            }

            return null;
        }

        /// <summary>
        /// The subscription made here is removed in RemoveFlyoutContentListeners when the flyout
        /// collapses or the view is disposed.
        /// </summary>
        protected override IDocumentPropertyEditor GetEditDocumentItemView(DocumentItem item, EditMode mode, System.Collections.Generic.Dictionary<string, object> itemExtraData)
        {
            var view = new EditDocumentItemView(item, this.Document, mode, itemExtraData)
            {
                Title = item.Product.Name
            };

            view.DocumentItemChanged += OnDocumentItemChanged;

            return view;
        }

        /// <summary>
        /// An edit produces e.Item as a new instance, so stored data is rekeyed from the selected
        /// item to it. This rekeying does not check IsCanceled.
        /// </summary>
        protected override void OnDocumentItemChanged(object sender, DocumentItemChangedEventArgs e)
        {
            // If this is edit and extra data is present for selected document item,
            // replace key with new one because we are creating new instance.
            if (e.EditMode == EditMode.Edit && viewModel.SelectedItem != null && this.extraData.ContainsKey(this.viewModel.SelectedItem))
            {
                var dataToMove = this.extraData[this.viewModel.SelectedItem];

                this.extraData.Remove(this.viewModel.SelectedItem);
                this.extraData.Add(e.Item, dataToMove);
            }

            base.OnDocumentItemChanged(sender, e);

            this.View.Flyout.Hide();

            FocusItemsGrid();

            if (!e.IsCanceled)
            {
                if (viewModel.SelectedItem != null)
                {
                    dgItems.ScrollIntoView(this.viewModel.SelectedItem);
                }

                UpdateTabHeader();

                // Save extra data.
                if (e.ExtraData != null)
                {
                    // Merges rather than replaces: incoming keys overwrite stored ones, and other
                    // stored keys remain. For example, stored {"x": 1, "y": 2} merged with {"x":
                    // 5} becomes {"x": 5, "y": 2}.
                    foreach (var item in e.ExtraData)
                    {
                        if (!this.extraData.ContainsKey(e.Item))
                        {
                            this.extraData[e.Item] = new System.Collections.Generic.Dictionary<string, object>();
                        }

                        this.extraData[e.Item][item.Key] = item.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets both logical focus and keyboard focus on the items grid.
        /// </summary>
        private void FocusItemsGrid()
        {
            dgItems.Focus();
            Keyboard.Focus(dgItems);
        }

        /// <summary>
        /// The product is fetched again by Id through ProductFacade. If no product is returned, an
        /// error notification is shown and nothing is added.
        /// </summary>
        private void OnProductSelected(object sender, RoutedEventArgs e)
        {
            // This should not happen
            if (productsTreeView.SelectedItem?.Id == null)
            {
                logger.Warning("Selected item Id is null. Aborting operation.");

                return;
            }

            var product = Singleton<ProductFacade>.Instance.GetProduct(productsTreeView.SelectedItem.Id);

            if (product != null)
            {
                AddNewItem(product);

            }
            else
            {
                viewModel.ShowNotification(
                    TranslationService.GetTranslation("Management.Documents.Document.Items.Missing"),
                    NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// Accepts only drag data in the "item" format that holds a Product; any other drop is
        /// ignored.
        /// </summary>
        private void OnItemsGridDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("item"))
            {
                Product product = e.Data.GetData("item") as Product;

                if (product != null)
                {
                    AddNewItem(product);
                }
            }
        }

        #endregion

        #region Dispose logic

        /// <summary>
        /// Detaches the editor that was just shown. Focus then returns to the product search box at
        /// ContextIdle priority.
        /// </summary>
        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            RemoveFlyoutContentListeners((sender as Flyout).Content as FrameworkElement);

            Dispatcher.BeginInvoke(new Action(() =>
                productsTreeView.FocusSearchBox()
            ), DispatcherPriority.ContextIdle);
        }

        private void RemoveFlyoutContentListeners(FrameworkElement content)
        {
            if (content != null)
            {
                if (content is EditDocumentItemView)
                {
                    ((EditDocumentItemView)content).DocumentItemChanged -= OnDocumentItemChanged;
                }
                else if (content is EditPaymentView)
                {
                    ((EditPaymentView)content).PaymentChanged -= OnPaymentChanged;
                }

                // The editor's view model is disposed only when it differs from this view's own
                // DataContext, so the shared view model is not disposed here.
                if (content.DataContext != null
                    && content.DataContext != this.DataContext
                    && content.DataContext is ViewModelBase)
                {
                    ((ViewModelBase)content.DataContext).Dispose();
                }
            }
        }

        /// <summary>
        /// Editor listeners are removed here only when the flyout is still open, since a collapsed
        /// flyout was already cleaned up in OnFlyoutCollapsed. The flyout is not touched once
        /// dispatcher shutdown has started. The tree view and the view model are disposed last,
        /// after every handler has been detached.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (!this.Dispatcher.HasShutdownStarted && this.View.Flyout != null)
            {
                if (this.View.Flyout.IsOpen)
                {
                    RemoveFlyoutContentListeners(this.View.Flyout.Content as FrameworkElement);
                }

                this.View.Flyout.Collapsed -= OnFlyoutCollapsed;
            }

            CollectionViewSource.GetDefaultView(dgItems.Items).CollectionChanged -= OnDataGridItemsCollectionChanged;
            CollectionViewSource.GetDefaultView(dgPayments.Items).CollectionChanged -= OnDataGridPaymentsCollectionChanged;

            EventAggregator.Instance
                .GetEvent<GuidedTourFinishedEvent>()
                .Unsubscribe(OnGuidedTourFinished);

            productsTreeView.ProductSelected -= OnProductSelected;
            dgItems.Drop -= OnItemsGridDrop;

            cbDiscountApplyRule.SelectionChanged -= OnDiscountApplyRuleChanged;
            cbCustomer.SearchTextChanged -= OnCustomerSearch;

            productsTreeView.Dispose();
            viewModel.Dispose();
        }

        #endregion

        private void OnMaximizeItems(object sender, RoutedEventArgs e)
        {
            // Toggles the maximized state, and the header is collapsed while the items grid is
            // maximized.
            viewModel.IsMaximized = !viewModel.IsMaximized;

            gridHeader.Visibility = viewModel.IsMaximized ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnDiscountApplyRuleChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the document as changed only when it already has items. The grid refresh below
            // runs in every case.
            if (Document?.Items.Any() == true)
            {
                viewModel.HasChanges = true;
                UpdateTabHeader();
            }

            dgItems.Items.Refresh();
        }

        private void OnCustomerSearch(object sender, SearchTextChangedEventArgs e)
        {
            viewModel.SearchCustomersText = e.Value;
        }

        /// <summary>
        /// Saves, then starts a fresh document, and shows the new document's number on the tab when
        /// this view sits directly in a ClosableTabItem.
        /// </summary>
        private void OnSaveAndNew(object sender, RoutedEventArgs e)
        {
            Save();

            viewModel.ResetDocument();

            var tabItem = this.Parent as ClosableTabItem;

            if (tabItem != null)
            {
                tabItem.Header = viewModel.Document.Number;
            }
        }

        private void OnSaveAndClose(object sender, RoutedEventArgs e)
        {
            Save(true);
        }
    }
}
