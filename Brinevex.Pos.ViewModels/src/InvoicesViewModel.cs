/*
 * Loads this cash register's documents for the current business day and reloads them whenever the
 * all-users switch changes. It deletes the selected document by running a separate workflow. When
 * that workflow completes, the handler detaches and reloads, which also clears the selection.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the sales history: the documents of the business day at this register, of
    /// the signed-in user or of all users.
    /// </summary>
    public class InvoicesViewModel : WorkflowViewModel
    {
        /// <summary>
        /// The sales history workflow's view model.
        /// </summary>
        public static InvoicesViewModel Current => GetCurrent<InvoicesViewModel>();

        private List<Document> _documents = new List<Document>();
        private Document _selectedDocument;
        private bool _showAllUsers;

        public InvoicesViewModel()
        {
            // Enabled only while a document is selected; the last argument is the delete security
            // key.
            DeleteDocument = new RelayCommand(x => OnDeleteDocument(), x => SelectedDocument != null, Constants.SECURITY_KEY_DELETE_DOCUMENT);

            if (!IsInDesignMode)
            {
                ShowInvoices();
            }
        }

        public RelayCommand DeleteDocument { get; }

        public List<Document> Documents
        {
            get => _documents;
            private set
            {
                _documents = value;
                OnPropertyChanged(nameof(Documents));
            }
        }

        public Document SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;
                OnPropertyChanged(nameof(SelectedDocument));
            }
        }

        public bool ShowAllUsers
        {
            get => _showAllUsers;
            set
            {
                _showAllUsers = value;
                OnPropertyChanged(nameof(ShowAllUsers));
                // Setting the switch reloads at once, so the list matches the new scope.
                ShowInvoices();
            }
        }

        public void ShowInvoices()
        {
            // The range covers the whole day, from midnight to one tick before the next midnight,
            // e.g. 00:00:00 to 23:59:59.9999999.
            var day = Session.BusinessDay.Date;

            Documents = Singleton<DocumentFacade>.Instance.GetDocuments(OrderFacade.Instance.GetCashRegister(), day, day.AddDays(1).AddTicks(-1), ShowAllUsers).ToList();
            // The old selection may be missing from the new list, so it is cleared.
            SelectedDocument = null;
        }

        /// <summary>
        /// Runs the document delete workflow for the selected document, then shows the list again.
        /// </summary>
        private void OnDeleteDocument()
        {
            var workflow = WorkflowManager.GetInstance("Brinevex.Pos.Document.Delete");
            workflow.SetVariable("Document", SelectedDocument);

            // Subscribing before Execute means the completion is caught even if the workflow
            // finishes during the call.
            Executor.WorkflowExecutionCompleted += OnDeleteCompleted;
            Executor.Execute(new WorkflowExecutorPayload(workflow) { AutoTransition = false });
        }

        private void OnDeleteCompleted(object sender, WorkflowExecutorEventArgs e)
        {
            // Detaching first keeps later workflows on the same executor from triggering another
            // reload.
            Executor.WorkflowExecutionCompleted -= OnDeleteCompleted;
            ShowInvoices();
        }
    }
}
