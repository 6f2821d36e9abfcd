/*
 * Event type whose payload is a deleted PrintStation; it adds no members.
 */
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Print.Stations.Models;

namespace Brinevex.Pos.Print.Stations
{
    public class PrintStationDeletedEvent : CompositeEvent<PrintStation>
    {
    }
}
