using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Published when a step of a guided tour is done; the tour elements that run after the named
    /// step come next.
    /// </summary>
    public class GuidedTourFinishedEvent : CompositeEvent<GuidedTourPayload>
    {
    }

    public class GuidedTourPayload
    {
        public GuidedTourPayload(string guidedTourName)
        {
            GuidedTourName = guidedTourName;
        }

        public string GuidedTourName { get; }
    }
}
