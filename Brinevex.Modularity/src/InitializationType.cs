/*
 * Two initialization modes for a module: as soon as available, or on demand.
 */
namespace Brinevex.Modularity
{
    public enum InitializationType
    {
        WhenAvailable,

        OnDemand
    }
}
