/*
 * Describes one workflow run for WorkflowExecutor: either the workflow itself or a name to
 * resolve, plus the settings used after it completes to move the parent workflow on.
 */
using Brinevex.Workflow;

namespace Brinevex.Pos.Common
{
    public class WorkflowExecutorPayload
    {
        WorkflowContext _workflow;
        /// <summary>
        /// Defaults to true, so the parent workflow is moved on after this one completes unless a
        /// caller turns it off.
        /// </summary>
        bool _autoTransition = true;

        public WorkflowExecutorPayload(string workflowName)
        {
            this.WorkflowName = workflowName;
        }

        public WorkflowExecutorPayload(WorkflowContext workflow)
        {
            this.Workflow = workflow;
        }

        public WorkflowContext Workflow
        {
            set { _workflow = value; }
            get { return _workflow; }
        }

        public string WorkflowName { get; set; }

        public bool AutoTransition
        {
            get { return _autoTransition; }
            set { _autoTransition = value; }
        }

        public string NextTransitionName { get; set; }
        public string ErrorTransitionName { get; set; }
        public string RedirectUri { get; set; }
    }
}
