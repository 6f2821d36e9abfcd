/*
 * Declares a pluggable source that returns a sequence of announcements.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IAnnouncementsProvider : IPluggable
    {
        IEnumerable<Announcement> GetAnnouncements();
    }
}
