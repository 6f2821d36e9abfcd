/*
 * Contract for one workflow extension: ShouldExecute decides whether it runs, Execute starts it,
 * and Completed reports that it finished.
 */
using Brinevex.Workflow;
using System;

namespace Brinevex.Pos.Common
{
    public interface IWorkflowTaskExtension
    {
        event EventHandler<OrderExtensionCompletedEventArgs> Completed;

        bool ShouldExecute(WorkflowContext context);
        void Execute(WorkflowContext context);
    }
}
