/*
 * Lifecycle states of a module, from none through initialization or its cancellation.
 */
namespace Brinevex.Modularity
{
    public enum ModuleState
    {
        None,

        Ready,

        Initializing,

        Initialized,

        InitializationCanceled
    }
}
