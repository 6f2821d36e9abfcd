/*
 * Management screen for documents: a data grid of documents driven by the view model, plus a tab
 * control where documents open in editor views and print previews open as closable tabs. Routed
 * commands bound in the constructor forward to the view model or open tabs. Event-aggregator
 * events create new document tabs and remove finished or deleted ones. Static flags shared by
 * every instance record whether the guided tours have run. CanClose lets the user save pending
 * changes; Close then detaches handlers and subscriptions and disposes tab contents and the view
 * model.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using Brinevex.Pos.Management.Documents.ViewModels;
using Brinevex.Pos.Management.Documents.Views.Dialogs;
using Brinevex.Pos.Print.Views;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using Brinevex.Pos.Common.Extensions;
using System.Windows;
using System.Windows.Input;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Logging;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Facade;
using System;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using System.Reflection;
using Brinevex.Pos.Facade.Services;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brinevex.Pos.Management.Documents.Views
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    [AccessKey("Management.Documents")]
    public partial class Default : 
        UserControl, 
        IValidatedManagementPlugin
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Translated display name, looked up once in the constructor and returned by DisplayName.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets application service.
        /// </summary>
        /// <value>Application service.</value>
        private IApplicationService ApplicationService => BrinevexContainer.Resolve<IApplicationService>();

        /// <summary>
        /// Runs once per type, so all instances share a single parsed icon geometry.
        /// </summary>
        static Default()
        {
            // Frozen so the shared Geometry is immutable and can be handed out through Icon by any
            // instance without being changed.
            icon = Geometry.Parse("M2 5v-5h20v5h-20zm20 2v17h-20v-17h20zm-4 11h-12v1h12v-1zm0-3h-12v1h12v-1zm0-3h-12v1h12v-1z");
            icon.Freeze();
        }

        /// <summary>
        /// InitializeComponent must run first, because the steps below use dgDocuments and other
        /// named elements that it creates.
        /// </summary>
        public Default()
        {
            InitializeComponent();

            _name = TranslationService.GetTranslation("Management.Documents");

            // Delete, Print and PrintPreview have CanExecute handlers that allow them only while
            // the first tab of documentsTabControl is selected; Refresh and New are always
            // enabled.
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanDelete));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint, CanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.PrintPreview, OnPrintPreview, CanExecute));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, OnNew));

            // These subscriptions are removed in Close; until then the aggregator can keep calling
            // this instance.
            EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Subscribe(OnDocumentChanged);
            EventAggregator.Instance.GetEvent<CreateDocumentEvent>().Subscribe(OnCreateDocument);

            // Shows a wait cursor while the grid is still generating row containers.
            this.dgDocuments.ItemContainerGenerator.StatusChanged += OnDocumentsItemContainerGeneratorStatusChanged;

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached on first load so the guided-tour check runs only once, even if the control
            // is loaded again.
            this.Loaded -= this.OnLoaded;

            // ApplicationIdle priority defers the check until loading and layout work is done, so
            // the tour's target buttons are in place.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (this.ShouldRunGuidedTour())
                {
                    this.AddGuidedTour();
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Returns true only when the static flag is false, no
        /// "GuidedTour.Management.Documents.Add" property is stored, and the last document id is 0
        /// or less. For example, with no stored property and a last id of 5, the flag becomes true
        /// and the result is false. A failing lookup also sets the flag and returns false, so later
        /// instances skip the lookups.
        /// </summary>
        private bool ShouldRunGuidedTour()
        {
            if (isAddDocumentGuidedTourExecuted == false)
            {
                isAddDocumentGuidedTourExecuted = this.ApplicationService.GetProperty("GuidedTour.Management.Documents.Add") != null;

                if (!isAddDocumentGuidedTourExecuted)
                {
                    try
                    {
                        if (BrinevexContainer.Resolve<IDocumentService>().GetLastDocumentId() > 0)
                        {
                            isAddDocumentGuidedTourExecuted = true;

                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);

                        isAddDocumentGuidedTourExecuted = true;

                        return false;
                    }

                    return true;
                }
            }

            // Reached only when the flag is already true, so the result here is false.
            return isAddDocumentGuidedTourExecuted == false;
        }

        private void AddGuidedTour()
        {
            // Context uses the same key that OnTourClosed stores as an application property, which
            // ShouldRunGuidedTour checks.
            var tour = new GuidedTour
            {
                Context = "GuidedTour.Management.Documents.Add",
                Items = new[]
                {
                    new GuidedTourItem
                    {
                        Title = TranslationService.GetTranslation("Management.Documents.Guide.Add.Title"),
                        Content = TranslationService.GetTranslation("Management.Documents.Guide.Add.Content"),
                        Placement = GuidedTourItem.ItemPlacement.Bottom,
                        Target = this.btnAddDocument,
                        AlternateTargets = new[] { this.ctxAddDocument }
                    }
                }
            };

            // Closing the tour persists its completion, so it is not shown again.
            tour.Closed += OnTourClosed;

            this.ContentGrid.Children.Add(tour);
        }

        private void OnTourClosed(object sender, RoutedEventArgs e)
        {
            isAddDocumentGuidedTourExecuted = true;

            // Stores the key that ShouldRunGuidedTour checks for a non-null value, so later
            // sessions also skip this tour.
            this.ApplicationService.AddProperty(new ApplicationProperty("GuidedTour.Management.Documents.Add", "1"));
        }

        private void OnDocumentsItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Arrow only once the generator reports ContainersGenerated; every other status shows
            // the wait cursor.
            this.Cursor = this.dgDocuments.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated ?
                Cursors.Arrow : Cursors.Wait;
        }

        private void OnNew(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.CreateDocument.Execute(null);
        }

        /// <summary>
        /// Inventory count documents first ask for a stock date and stop if the dialog is
        /// cancelled. The chosen value keeps its time of day in StockDate, while Date and DueDate
        /// get only its date part. For example, a pick of 14:30 on some day gives StockDate at
        /// 14:30 and Date at midnight of that day. Other types use the current time and today's
        /// date.
        /// </summary>
        private void OnCreateDocument(CreateDocumentPayload payload)
        {
            var stockDate = DateTime.Now;
            var documentdate = DateTime.Today;

            if (payload.DocumentType.EditorType == EditorType.InventoryCount)
            {
                var dialog = new StockDateDialog
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Inventory.Date"),
                    Subtitle = TranslationService.GetTranslation("Management.Documents.Inventory.Date.Description")
                };

                // Writes the dialog's choice into the captured locals that the new document is
                // built from.
                EventHandler<StockDateEventArgs> handleDateConfirmed = (sender, e) =>
                {
                    stockDate = e.Date;
                    documentdate = e.Date.Date;
                };

                dialog.DateSelected += handleDateConfirmed;

                var dialogResult = viewModel.ShowDialog(dialog);

                // Detached right after the modal dialog returns, so the handler does not outlive
                // this call.
                dialog.DateSelected -= handleDateConfirmed;

                // A null result (dialog dismissed) and false are both treated as cancellation.
                if (dialogResult == false || dialogResult == null)
                {
                    return;
                }
            }

            this.Cursor = Cursors.Wait;

            Document document = new Document
            {
                DocumentType = payload.DocumentType,
                Date = documentdate,
                DueDate = documentdate,
                StockDate = stockDate,
                User = Session.Get<User>(),
                Warehouse = payload.DocumentType.Warehouse
            };

            // Inventory counts and loss-and-damage documents are left without a paid status; all
            // other types start as not paid.
            if (!document.IsInventoryCount && !document.IsLossAndDamage)
            {
                document.PaidStatus = PaidStatus.NotPaid;
            }

            var view = DocumentViewFactory.GetDocumentView(document);

            var tab = new ClosableTabItem()
            {
                Header = document.Number,
                Content = view
            };

            // These handlers are detached again in OnTabItemClosing or Close.
            view.PrintPreview += OnPrintPreview;
            view.CreateDocumentReference += OnCreateDocumentReference;

            documentsTabControl.Items.Add(tab);
            this.SelectTabItem(tab);

            this.Cursor = Cursors.Arrow;
        }

        private void OnCreateDocumentReference(object sender, DocumentEventArgs e)
        {
            this.OpenDocument(e.Document);
        }

        /// <summary>
        /// If a tab for the document is already open, IsDocumentOpen selects it and nothing else
        /// happens. A document with an Id is reloaded through the facade, and a null result shows
        /// an error notification. A document without an Id is shown as passed in.
        /// </summary>
        private void OpenDocument(Document document)
        {
            this.Cursor = Cursors.Wait;

            if (!this.IsDocumentOpen(document))
            {
                if (document.Id != null)
                {
                    document = Singleton<DocumentFacade>.Instance.GetDocument(document.Id);
                }

                if (document != null)
                {
                    var view = DocumentViewFactory.GetDocumentView(document);

                    var tab = new ClosableTabItem()
                    {
                        Header = document.Number,
                        Content = view
                    };

                    view.PrintPreview += OnPrintPreview;
                    view.CreateDocumentReference += OnCreateDocumentReference;

                    documentsTabControl.Items.Add(tab);
                    this.SelectTabItem(tab);
                }
                else
                {
                    viewModel.ShowNotification(TranslationService.GetTranslation("Management.Documents.NoDocument"), NotificationMessageType.Error);
                }
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Prints the document selected in the grid; CanExecute only enables this when a document
        /// is selected on the first tab.
        /// </summary>
        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.SelectedDocument.Document.Print();
        }

        private void OnDocumentChanged(DocumentChangedPayload obj)
        {
            // Only finished edits or deletions close the tab; cancelled changes leave it open.
            // Removal is queued on the dispatcher, so it runs after the current event handling.
            if (!obj.IsCanceled && (obj.IsDoneEditing || obj.IsDeleted))
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {

                    var tabItem = this.GetTabItem(obj.Document);

                    if (tabItem != null)
                    {
                        this.documentsTabControl.Items.Remove(tabItem);
                    }
                }));
            }
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.DeleteDocument.Execute(null);
        }

        /// <summary>
        /// Enabled when the list tab (index 0) is active and either one document or any document in
        /// the selection is chosen.
        /// </summary>
        private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentsTabControl.SelectedIndex == 0 &&
                (viewModel.IsDocumentSelected || viewModel.AnyDocumentSelected);
        }

        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentsTabControl.SelectedIndex == 0 && viewModel.IsDocumentSelected;
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Search();
        }

        /// <summary>
        /// Only a left double click on a selected row opens the document; marking it handled stops
        /// the event from being processed again further up.
        /// </summary>
        private void OnDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && sender is DataGridRow && ((DataGridRow)sender).IsSelected)
            {
                e.Handled = true;

                this.Edit();
            }
        }

        private void Edit()
        {
            // The "as" cast gives null when the selected item is not a Document.
            this.OpenDocument(viewModel.SelectedDocument.Document as Document);
        }

        private void OnPrintPreview(object sender, DocumentEventArgs e)
        {
            this.ShowPrintPreview(e.Document);
        }

        /// <summary>
        /// ReportFileHelper.Try receives the document type's print template and the right-to-left
        /// setting, and passes a template name and possibly an exception to the callback. On an
        /// exception the error is logged and a custom-template error dialog is shown; only a true
        /// result continues to build the preview tab. The cursor is reset in finally, whatever the
        /// outcome.
        /// </summary>
        private void ShowPrintPreview(Document document)
        {
            this.Cursor = Cursors.Wait;

            try
            {
                ReportFileHelper.Try(document.DocumentType.PrintTemplate, TranslationService.IsRightToLeft,
                    (templateName, exception) =>
                    {
                        if (exception != null)
                        {
                            logger.Error(exception);

                            // Any result other than true (false or null) abandons the preview.
                            if (BrinevexContainer.Resolve<IDialogService>().ShowDialog(
                                BrinevexContainer.GetInstance<ICustomTemplateErrorDialog>()) != true)
                            {
                                return;
                            }
                        }

                        var preview = new PrintPreview(
                            BrinevexContainer.Resolve<IPrintService>().GetPayload(document, templateName));

                        var tab = new ClosableTabItem
                        {
                            Header = TranslationService.GetTranslation("Invoices.Documents.Print.Preview") + ": " + document.Number,
                            Content = preview
                        };

                        this.documentsTabControl.Items.Add(tab);
                        this.SelectTabItem(tab);
                    });
            }
            catch (TypeInitializationException ex)
            {
                logger.Info("TypeInitializationException caught. Cheking for type load exceptions.");
                logger.Error(ex);

                if (ex.InnerException != null && ex.InnerException is ReflectionTypeLoadException)
                {
                    SystemHelper.LogTypeLoadException((ReflectionTypeLoadException)ex.InnerException, logger);
                }

                this.viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
            }
            catch (ReflectionTypeLoadException ex)
            {
                SystemHelper.LogTypeLoadException(ex, logger);

                this.viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);
            }
            catch (System.Exception ex)
            {
                this.viewModel.ShowNotification(ex.Message, NotificationMessageType.Error);

                logger.Error(ex);
            }
            finally { this.Cursor = Cursors.Arrow; }
        }

        /// <summary>
        /// Has a side effect: an open tab for the document is also selected.
        /// </summary>
        private bool IsDocumentOpen(Document document)
        {
            var tab = GetTabItem(document);

            if (tab != null)
            {
                this.SelectTabItem(tab);
            }

            return tab != null;
        }

        /// <summary>
        /// Matches tabs by document Id. Tabs whose content is not an IDocumentView (for example
        /// print previews) are skipped, and a document with a null Id never matches.
        /// </summary>
        private ClosableTabItem GetTabItem(Document document)
        {
            foreach (ClosableTabItem tab in this.documentsTabControl.Items)
            {
                var view = tab.Content as IDocumentView;

                if (view != null && view.Document?.Id != null && view.Document.Id.Equals(document.Id))
                {
                    return tab;
                }
            }

            return null;
        }

        private void SelectTabItem(ClosableTabItem tab)
        {
            this.documentsTabControl.SelectedItem = tab;
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            this.Edit();
        }

        /// <summary>
        /// A document view whose Close returns false cancels the closing. Otherwise its handlers
        /// are detached, and any disposable content is disposed.
        /// </summary>
        private void OnTabItemClosing(object sender, ClosableItemEventArgs e)
        {
            if (e.Item.Content is IDocumentView && !((IDocumentView)e.Item.Content).Close())
            {
                e.Cancel = true;

                return;
            }
            else if (e.Item.Content is IDocumentView)
            {
                var view = ((IDocumentView)e.Item.Content);

                view.PrintPreview -= OnPrintPreview;
                view.CreateDocumentReference -= OnCreateDocumentReference;
            }

            if (e.Item.Content is IDisposable)
            {
                ((IDisposable)e.Item.Content).Dispose();
            }
        }

        /// <summary>
        /// Command version of print preview; it uses the grid selection, while the overload taking
        /// DocumentEventArgs serves requests raised by open document views.
        /// </summary>
        private void OnPrintPreview(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowPrintPreview(viewModel.SelectedDocument.Document as Document);
        }

        /// <summary>
        /// Search text from the customer filter is passed straight to the view model.
        /// </summary>
        private void OnCustomerSearch(object sender, SearchTextChangedEventArgs e)
        {
            viewModel.SearchCustomersText = e.Value;
        }

        private void OnProductSearch(object sender, SearchTextChangedEventArgs e)
        {
            viewModel.SearchProductsText = e.Value;
        }

        #region IGuidedTourElement implementation

        /// <summary>
        /// Reading this property sets the static isGuidedTourExecuted flag, so IsExecuted returns
        /// true from then on.
        /// </summary>
        public GuidedTourItem GuidedTourItem
        {
            get
            {
                isGuidedTourExecuted = true;

                return new GuidedTourItem
                {
                    Title = TranslationService.GetTranslation("Management.Documents.Guide.Title"),
                    Content = TranslationService.GetTranslation("Management.Documents.Guide.Content")
                };
            }
        }

        /// <summary>
        /// Context of the tour this one runs after.
        /// </summary>
        public string RunAfter => "GuidedTour.Management.Customers.Add";

        public string Context => "GuidedTour.Management.Documents";

        #endregion

        #region IValidatedManagementPlugin implementation

        /// <summary>
        /// Static fields are shared by every instance of this control.
        /// </summary>
        private static Geometry icon;
        /// <summary>
        /// Null means it is not yet known whether the overview tour has run; IsExecuted then asks
        /// the document service.
        /// </summary>
        private static bool? isGuidedTourExecuted = null;
        /// <summary>
        /// Set once the add-document tour has completed, has been stored as done, or is judged
        /// unnecessary.
        /// </summary>
        private static bool isAddDocumentGuidedTourExecuted = false;

        /// <summary>
        /// While the flag is null, any saved document (last id &gt; 0) counts as executed. If that
        /// lookup throws, the error is logged and the result falls through to false.
        /// </summary>
        public bool IsExecuted
        {
            get
            {
                if (!isGuidedTourExecuted.HasValue)
                {
                    try
                    {
                        return BrinevexContainer.Resolve<IDocumentService>().GetLastDocumentId() > 0;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }

                return isGuidedTourExecuted.GetValueOrDefault();
            }
        }

        public int DisplayIndex => 10;

        public string DisplayName => _name;

        public object Icon => icon;

        public void Initialize()
        { }

        /// <summary>
        /// Walks the open document views and asks Yes/No/Cancel for each one with changes. Cancel
        /// (null) stops the close, Yes saves and stops the close if saving fails, and No goes on to
        /// the next view.
        /// </summary>
        public bool CanClose()
        {
            // Try to close all document views.
            // If any returns false, cancel closing.

            foreach (var view in from x in documentsTabControl.Items.OfType<ClosableTabItem>() 
                                        where x.Content is IDocumentView 
                                        select (IDocumentView)x.Content)
            {
                // Check if save is needed first
                if (view.HasChanges)
                {
                    var result = viewModel.ShowDialog(string.Format(TranslationService.GetTranslation("Management.Documents.Document.UnsavedChanges.Confirmation"), view.Document.Number), TranslationService.GetTranslation("Management.Documents.Document.UnsavedChanges"), MessageBoxButton.YesNoCancel, DialogType.Warning);

                    // Null is the Cancel answer of the Yes/No/Cancel dialog.
                    if (result == null)
                    {
                        return false;
                    }
                    else if (result == true)
                    {
                        if (!view.Save())
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Cleanup is queued at Background priority, so it runs after pending higher-priority
        /// dispatcher work. It removes bindings and event subscriptions and frees resources for
        /// tabs whose CanClose is true. A tab's own view model is disposed only when it differs
        /// from this control's DataContext, so the shared view model is disposed just once, at the
        /// end.
        /// </summary>
        public void Close()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Clear bindings
                this.ClearCommandAndInputBindings();

                EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Unsubscribe(OnDocumentChanged);

                EventAggregator.Instance.GetEvent<CreateDocumentEvent>().Unsubscribe(OnCreateDocument);

                foreach (var item in this.documentsTabControl.Items.Cast<ClosableTabItem>().Where(x => x.CanClose))
                {
                    if (item.Content is IDocumentView)
                    {
                        var view = ((IDocumentView)item.Content);

                        view.PrintPreview -= OnPrintPreview;
                        view.CreateDocumentReference -= OnCreateDocumentReference;
                    }

                    // Free up tab resources
                    if (item.Content is IDisposable)
                    {
                        ((IDisposable)item.Content).Dispose();
                    }
                    else if (item.Content != null && item.Content is FrameworkElement && ((FrameworkElement)item.Content).DataContext != null && ((FrameworkElement)item.Content).DataContext != this.DataContext && ((FrameworkElement)item.Content).DataContext is ViewModelBase)
                    {
                        ((ViewModelBase)((FrameworkElement)item.Content).DataContext).Dispose();
                    }
                }

                // Detached here to match the subscription made in the constructor.
                this.dgDocuments.ItemContainerGenerator.StatusChanged -= OnDocumentsItemContainerGeneratorStatusChanged;

                this.documentsTabControl.ItemClosing -= OnTabItemClosing;

                // Disposed last, after the tab contents that may still use it.
                this.viewModel.Dispose();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion
    }
}
