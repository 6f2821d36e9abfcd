using Brinevex.Modularity;
using Brinevex.Workflow;
using System;

namespace Brinevex.Pos.Common
{
    /// <summary>
    /// Represents order workflow extension plugin.
    /// </summary>
    public interface IOrderWorkflowExtension : IPlugin
    {
        /// <summary>
        /// Raised when order operation is completed. OrderWorkflow will forward input data to output in order to pass the data to next extension.
        /// <remarks>This event is used only in interactivee workflow mode.</remarks>
        /// </summary> 
        event EventHandler<OrderExtensionCompletedEventArgs> Completed;

        /// <summary>
        /// Raises <see cref="Completed"/> event.
        /// </summary> 
        void OnCompleted();

        /// <summary>
        /// Exceutes this extension within specified <paramref name="context"/>.
        /// </summary>
        void Execute(WorkflowContext context);

        /// <summary>
        /// Determines whether this extension should be executed against specified <paramref name="context"/>.
        /// </summary>
        bool ShouldExecute(WorkflowContext context);
    }
}
