/*
 * Base for order workflow extensions: subclasses implement Initialize, ShouldExecute and Execute,
 * and call OnCompleted to raise Completed with empty arguments.
 */
using Brinevex.Modularity;
using Brinevex.Workflow;
using System;

namespace Brinevex.Pos.Common
{
    public abstract class OrderWorkflowExtensionBase : IOrderWorkflowExtension
    {
        public event EventHandler<OrderExtensionCompletedEventArgs> Completed;

        public void OnCompleted()
        {
            Completed?.Invoke(this, new OrderExtensionCompletedEventArgs());
        }

        public abstract void Initialize();
		public abstract bool ShouldExecute(WorkflowContext context);
		public abstract void Execute(WorkflowContext context);	
    }
}
