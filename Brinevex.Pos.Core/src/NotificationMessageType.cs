/*
 * Notification message kinds; None is zero and the default, and the others count from one to ten.
 */
namespace Brinevex.Pos.Core
{
    public enum NotificationMessageType
    {
        None = 0,
        Info,
        Success,
        Warning,
        Error,
        Critical,
        Danger,
        Alert,
        Confirmation,
        Notice,
        System
    }
}
