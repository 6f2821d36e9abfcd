/*
 * Keeps the document list of the management screen. Search loads every document from the facade,
 * filters them in memory by customer and product name, and rebuilds the observable list. The
 * constructor subscribes to DocumentChangedEvent and runs a first search, and OnDisposing
 * unsubscribes. Deleting never edits the list directly; rows change only through
 * OnDocumentChanged.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Management.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// The list of documents, narrowed by customer and product name; creates (after asking the
    /// document type) and deletes documents. Saved and deleted documents refresh the list.
    /// </summary>
    public class DocumentsViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<DocumentsViewModel>();

        private DocumentDisplayViewModel _selectedDocument;
        private string _searchCustomersText;
        private string _searchProductsText;

        public DocumentsViewModel()
        {
            // Only opens the type dialog and ignores its result; the document is created after the
            // type is chosen.
            CreateDocument = new RelayCommand(x => ShowDialog(BrinevexContainer.GetInstance<ISelectDocumentTypeDialog>()));
            // Enabled while a row is highlighted or at least one row is checked.
            DeleteDocument = new RelayCommand(x => OnDelete(), x => IsDocumentSelected || AnyDocumentSelected);

            // Lets the list follow documents saved or deleted from their editor tabs.
            EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Subscribe(OnDocumentChanged);

            Search();
        }

        public RelayCommand CreateDocument { get; }

        public RelayCommand DeleteDocument { get; }

        public ObservableCollection<DocumentDisplayViewModel> Documents { get; } = new ObservableCollection<DocumentDisplayViewModel>();

        public DocumentDisplayViewModel SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                OnPropertyChanged(nameof(SelectedDocument));
                // IsDocumentSelected is derived from the selection, so its change is raised here
                // for bindings.
                OnPropertyChanged(nameof(IsDocumentSelected));
            }
        }

        public bool IsDocumentSelected => SelectedDocument != null;

        public bool AnyDocumentSelected => Documents.Any(x => x.IsSelected);

        public string SearchCustomersText
        {
            get { return _searchCustomersText; }
            set
            {
                _searchCustomersText = value;
                // Each change reloads all documents and filters again. Both texts apply together,
                // so a document must match both.
                Search();
            }
        }

        public string SearchProductsText
        {
            get { return _searchProductsText; }
            set
            {
                _searchProductsText = value;
                Search();
            }
        }

        public void Search()
        {
            // Empty parameters fetch everything; the name filters below then narrow the result in
            // memory.
            var documents = Singleton<DocumentFacade>.Instance.GetDocuments(new DocumentSearchParameters());

            if (!string.IsNullOrEmpty(SearchCustomersText))
            {
                // Keeps documents whose customer name contains the text, ignoring case; for
                // example "ann" keeps "BANNER". A missing customer or name makes the comparison
                // false, so that document is dropped.
                documents = documents.Where(x => x.Customer?.Name?.IndexOf(SearchCustomersText, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (!string.IsNullOrEmpty(SearchProductsText))
            {
                // Keeps a document if the product name of any of its items contains the text.
                documents = documents.Where(x => x.Items.Any(i => i.Product?.Name?.IndexOf(SearchProductsText, StringComparison.OrdinalIgnoreCase) >= 0));
            }

            Documents.Clear();

            foreach (var document in documents)
            {
                Documents.Add(new DocumentDisplayViewModel(document));
            }

            // The previous selection pointed at a row that is no longer in the list.
            SelectedDocument = null;
        }

        /// <summary>
        /// Deletes the checked documents, or the selected one, after a yes; each goes through the
        /// delete workflow.
        /// </summary>
        private void OnDelete()
        {
            // Checked rows take precedence; only when none are checked is the highlighted row
            // deleted alone.
            var documents = AnyDocumentSelected ? Documents.Where(x => x.IsSelected).ToList() : new[] { SelectedDocument }.ToList();

            // The prompt lists the numbers of every document to delete. Only an explicit yes goes
            // ahead; a dismissed dialog counts as no.
            if (ShowDialog(string.Format(TranslationService.GetTranslation("Management.Documents.Delete.Confirmation"), string.Join(", ", documents.Select(x => x.Number))),
                TranslationService.GetTranslation("Management.Documents.Delete"), MessageBoxButton.YesNo, DialogType.Warning) == true)
            {
                foreach (var document in documents)
                {
                    // The rows stay here until the change event reaches OnDocumentChanged.
                    document.Document.Delete();
                }
            }
        }

        private void OnDocumentChanged(DocumentChangedPayload payload)
        {
            if (payload.IsDeleted)
            {
                // Rows are matched by Id, so a row whose Id is null never matches.
                var deleted = Documents.FirstOrDefault(x => x.Id != null && x.Id.Equals(payload.Document?.Id));

                if (deleted != null)
                {
                    Documents.Remove(deleted);
                }
            }
            else if (!payload.IsCanceled)
            {
                // Any other change that was not canceled, such as a save, reloads the whole list
                // so that new and edited documents appear.
                Search();
            }
        }

        protected override void OnDisposing()
        {
            // Undoes the constructor's Subscribe.
            EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Unsubscribe(OnDocumentChanged);

            base.OnDisposing();
        }
    }
}
