/*
 * Holds only a visibility flag, which starts true so new announcements are shown.
 */
namespace Brinevex.Pos.Core.Models
{
    public class Announcement
    {
        public bool IsVisible { get; set; } = true;
    }
}
