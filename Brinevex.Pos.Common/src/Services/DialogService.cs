/*
 * Shows modal dialogs by publishing them on the event aggregator instead of opening windows
 * itself. The message overloads fill in defaults step by step: no title, the OK button and
 * DialogType.None. They then copy the values onto a message box resolved from the container. The
 * generic overload resolves any IModalDialog type instead. Every path ends in
 * ShowDialog(IModalDialog), which wraps the dialog in a ModalDialogPayload, publishes a
 * ModalDialogEvent and returns the payload's Result.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Views;
using System.Windows;

namespace Brinevex.Pos.Common.Services
{
    public class DialogService : IDialogService
    {
        public bool? ShowDialog(string message) => ShowDialog(message, (string)null);

        public bool? ShowDialog(string message, MessageBoxButton buttons) => ShowDialog(message, null, buttons);

        public bool? ShowDialog(string message, string title) => ShowDialog(message, title, MessageBoxButton.OK);

        public bool? ShowDialog(string message, string title, MessageBoxButton buttons) => ShowDialog(message, title, buttons, DialogType.None);

        public bool? ShowDialog(string message, string title, MessageBoxButton buttons, DialogType type)
        {
            // A message box is resolved from the container on each call and then filled in.
            var dialog = BrinevexContainer.GetInstance<IDialogMessageBox>();

            dialog.Message = message;
            dialog.Title = title;
            dialog.MessageBoxButton = buttons;
            dialog.DialogType = type;

            return ShowDialog(dialog);
        }

        public bool? ShowDialog<T>() where T : IModalDialog => ShowDialog(BrinevexContainer.GetInstance<T>());

        public bool? ShowDialog(IModalDialog dialog)
        {
            var request = new ModalDialogPayload
            {
                Content = dialog
            };

            EventAggregator.Instance.GetEvent<ModalDialogEvent>().Publish(request);

            // Result is read as soon as Publish returns, so it holds an answer only if a
            // subscriber set it before returning.
            return request.Result;
        }
    }
}
