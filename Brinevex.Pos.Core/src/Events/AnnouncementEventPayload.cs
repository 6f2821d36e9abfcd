using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core.Events
{
    /// <summary>
    /// Announcement stays null until set; the payload carries nothing else.
    /// </summary>
    public class AnnouncementEventPayload
    {
        /// <summary>
        /// Gets or sets announcement.
        /// </summary>
        public Announcement Announcement { get; set; }
    }
}
