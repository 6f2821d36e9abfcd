using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Asks the management screen to show a view in its dialog, or to hide the dialog.
    /// </summary>
    public class DialogViewEvent : CompositeEvent<DialogViewPayload>
    {
    }

    public class DialogViewPayload
    {
        public DialogViewPayload()
            : this(true)
        {
        }

        public DialogViewPayload(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; }

        public string Title { get; set; }

        public object Content { get; set; }
    }
}
