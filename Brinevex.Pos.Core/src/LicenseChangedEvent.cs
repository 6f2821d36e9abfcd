using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published when the store's licence file has been replaced, so that licensed modules read it
    /// again.
    /// </summary>
    public class LicenseChangedEvent : CompositeEvent<LicenseChangedEventArgs>
    {
    }

    public class LicenseChangedEventArgs
    {
    }
}
