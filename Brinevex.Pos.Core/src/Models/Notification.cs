namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A message shown to the user for a while, published through NotificationEvent.
    /// </summary>
    public class Notification
    {
        public Notification(string message) : this(message, NotificationMessageType.Info)
        {
        }

        public Notification(string message, NotificationMessageType type)
        {
            Message = message;
            Type = type;
        }

        public string Message { get; set; }

        public NotificationMessageType Type { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
