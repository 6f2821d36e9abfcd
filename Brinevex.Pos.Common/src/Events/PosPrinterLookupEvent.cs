using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when printer lookup is required.
    /// </summary>
    public class PosPrinterLookupEvent : CompositeEvent<PosPrinterLookupEventArgs>
    {
    }
}
