/*
 * Runs the "Brinevex.Pos.Document" workflow and passes it a variable listing the keys "Order" and
 * "PAYMENTS". Handlers are attached each time the workflow is built. On completion, the workflow's
 * "Document" is copied into the runner's own context. On error, a notification is published
 * through the dispatcher. Dispose detaches both handlers.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Windows;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class DocumentWorkflowRunner : WorkflowRunner
    {
        private WorkflowContext workflow;

        public DocumentWorkflowRunner()
        {
            WorkflowName = "Brinevex.Pos.Document";

            var keys = new string[]
            {
                "Order",
                "PAYMENTS"
            };

            // This is a single variable named "Variables" whose value is the comma-joined string
            // "Order,PAYMENTS".
            Variables.Add(new WorkflowVariable("Variables", string.Join(",", keys)));
        }

        protected override WorkflowContext GetWorkflow()
        {
            workflow = base.GetWorkflow();

            workflow.Error += OnWorkflowError;
            workflow.Completed += OnWorkflowCompleted;

            return workflow;
        }

        private void OnWorkflowCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
        {
            // The handler detaches itself, so each subscription handles only one completion.
            sender.Completed -= OnWorkflowCompleted;

            Context.SetVariable("Document", sender.GetVariable<Document>("Document"));
        }

        private void OnWorkflowError(WorkflowContext sender, WorkflowExceptionEventArgs e)
        {
            // When the exception has no inner exception, the translated generic
            // "Document.Create.Error" text is used instead.
            var errorMessage = e.InnerException?.Message ?? TranslationService.GetTranslation("Document.Create.Error");

            // The notification is queued on the application dispatcher at ApplicationIdle priority
            // rather than published directly from the handler.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(errorMessage, Core.NotificationMessageType.Error));
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Clear event handlers
            if (workflow != null)
            {
                workflow.Completed -= OnWorkflowCompleted;
                workflow.Error -= OnWorkflowError;
            }
        }
    }
}
