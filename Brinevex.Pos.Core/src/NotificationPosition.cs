/*
 * Notification positions; Top is zero and so the default.
 */
namespace Brinevex.Pos.Core
{
    public enum NotificationPosition
    {
        Top = 0,
        Bottom
    }
}
