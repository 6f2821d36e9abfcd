using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Windows.Media;

namespace Brinevex.Pos.Common.SalesHistory
{
    /// <summary>
    /// An action of the sales history screen on the selected document: the document goes into the
    /// workflow's "Document" variable, then the screen's transition of the action's name is taken,
    /// or the action's page is shown over the screen (its Close shows the screen again).
    /// </summary>
    public abstract class SalesHistoryPluginBase : ISalesHistoryPlugin
    {
        private readonly string transition;
        private readonly string uri;
        private readonly string securityKey;

        protected SalesHistoryPluginBase(string transition, int displayIndex, string uri = null, string securityKey = null)
        {
            this.transition = transition;
            this.uri = uri;
            this.securityKey = securityKey;
            DisplayIndex = displayIndex;
        }

        public string DisplayName => TranslationService.GetTranslation("Invoices.Documents." + transition);

        public int DisplayIndex { get; }

        public Geometry Icon => null;

        /// <summary>
        /// Offered to a user who holds the action's security key, when it has one.
        /// </summary>
        public bool IsEnabled => securityKey == null || UserFacade.Instance.IsAuthorized(securityKey);

        public Document Document { get; set; }

        protected WorkflowExecutor Executor => BrinevexContainer.Resolve<WorkflowExecutor>();

        public void Initialize()
        {
            // The list holds the documents' headers; the action works on the whole document.
            var document = DocumentFacade.Instance.GetDocument(Document.Id);

            Executor.Current.SetVariable("Document", document);
            SetVariables(Executor.Current, document);

            if (uri == null)
            {
                Executor.CurrentTask.ChooseTransition(transition);
            }
            else
            {
                EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(uri));
            }
        }

        protected virtual void SetVariables(WorkflowContext context, Document document)
        {
        }
    }
}
