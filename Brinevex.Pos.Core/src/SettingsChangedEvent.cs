using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published after the settings have been saved.
    /// </summary>
    public class SettingsChangedEvent : CompositeEvent<SettingsChangedPayload>
    {
    }
}
