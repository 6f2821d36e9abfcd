namespace Brinevex.Pos.Core.Models
{
    /// <summary>
    /// A message for the user with its title.
    /// </summary>
    public class MessageDescriptor
    {
        public MessageDescriptor(string message, string title)
        {
            Message = message;
            Title = title;
        }

        public string Message { get; }

        public string Title { get; }
    }
}
