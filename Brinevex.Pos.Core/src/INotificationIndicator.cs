/*
 * Defines a contract whose implementers expose one read-only flag about notifications.
 */
namespace Brinevex.Pos.Core
{
    public interface INotificationIndicator
    {
        bool HasNotifications { get; }
    }
}
