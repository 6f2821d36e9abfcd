using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Views;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when modal dialog is opened/closed.
    /// </summary>
    public class ModalDialogEvent : CompositeEvent<ModalDialogPayload>
    {
    }

    /// <summary>
    /// Carries information about opened modal dialog.
    /// </summary>
    public class ModalDialogPayload
    {
        /// <summary>
        /// Content and Result both start null, which reads as a show request.
        /// </summary>
        public ModalDialogPayload()
        {

        }

        /// <summary>
        /// Initializes new instance of <see cref="ModalDialogPayload"/>.
        /// </summary>
        /// <param name="content">Dialog content.</param>
        public ModalDialogPayload(IModalDialog content)
        {
            // Result stays null, so this payload announces a show request until Result is set.
            Content = content;
        }

        /// <summary>
        /// Gets opened dialog.
        /// </summary>
        public IModalDialog Content { get; set; }

        /// <summary>
        /// In posted event, <c>null</c> is used to notify about show request, <c>true/false</c> to notify about dialog closing.
        /// </summary>
        public bool? Result { get; set; }
    }
}
