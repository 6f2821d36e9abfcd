/*
 * Marks a type as a plugin, which is always created on demand rather than initialized when
 * available.
 */
namespace Brinevex.Modularity
{
    /// <summary>
    /// Marks class as plugin.
    /// </summary>
    public class PluginAttribute : PluggableAttribute
    {
        public override InitializationType InitializationType
        {
            get
            {
                return InitializationType.OnDemand;
            }
        }
    }
}
