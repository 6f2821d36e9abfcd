using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// Posted when a change takes effect only after the application restarts.
    /// </summary>
    public class RestartRequiredEvent : CompositeEvent<RestartRequiredPayload>
    {
    }
}
