using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Defines workflow task that runs all post order selection extensions.
    /// </summary>
    public class PostOrderSelectionPluginsTask : WorklfowExtensionPluginsTaskBase<IPostOrderSelectionWorkflowExtension>
    {
        /// <summary>
        /// The extension type is fixed by the generic argument; no setup is needed here.
        /// </summary>
        public PostOrderSelectionPluginsTask()
        {
        }
    }
}
