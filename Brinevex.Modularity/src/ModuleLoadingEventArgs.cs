/*
 * Setting Cancel during ModuleLoading keeps the item out of the catalog.
 */
namespace Brinevex.Modularity
{
    public class ModuleLoadingEventArgs : ModuleEventArgs
    {
        public bool Cancel { get; set; }
    }
}
