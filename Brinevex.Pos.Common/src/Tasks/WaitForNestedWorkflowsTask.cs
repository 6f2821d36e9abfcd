using Brinevex.Modularity.Infrastructure;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Goes on once the workflows that the step before started have completed: an item workflow
    /// may finish later through the dispatcher (ValidateOrderItemTask), and a workflow can only
    /// complete when it is on the top of the executor's stack.
    /// </summary>
    public class WaitForNestedWorkflowsTask : Task
    {
        private WorkflowExecutor Executor => BrinevexContainer.Resolve<WorkflowExecutor>();

        public override void Execute()
        {
            if (ReferenceEquals(Executor.Current, Context))
            {
                ChooseTransition();
            }
            else
            {
                Executor.WorkflowExecutionCompleted += OnWorkflowExecutionCompleted;
            }
        }

        private void OnWorkflowExecutionCompleted(object sender, WorkflowExecutorEventArgs e)
        {
            if (ReferenceEquals(Executor.Current, Context))
            {
                Executor.WorkflowExecutionCompleted -= OnWorkflowExecutionCompleted;

                ChooseTransition();
            }
        }
    }
}
