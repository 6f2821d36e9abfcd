using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// Message with the buttons of a MessageBoxButton: OK and Yes give true, No false, Cancel false
    /// beside OK and no answer (null) beside Yes and No.
    /// </summary>
    [MapType(typeof(IDialogMessageBox))]
    public partial class DialogMessageBox : ModalDialog, IDialogMessageBox
    {
        private MessageBoxButton buttons;
        private DialogType dialogType;

        public DialogMessageBox()
        {
            InitializeComponent();
            MessageBoxButton = MessageBoxButton.OK;
        }

        /// <summary>
        /// A Yes/No question has no answer for a closed dialog, so only its buttons close it.
        /// </summary>
        public override bool AllowBackdrop => buttons != MessageBoxButton.YesNo;

        public string Title { get => title.Text; set => title.Text = value; }

        public string Message { get => message.Text; set => message.Text = value; }

        public MessageBoxButton MessageBoxButton
        {
            get => buttons;
            set
            {
                buttons = value;
                ok.Visibility = Show(value == MessageBoxButton.OK || value == MessageBoxButton.OKCancel);
                yes.Visibility = no.Visibility = Show(value == MessageBoxButton.YesNo || value == MessageBoxButton.YesNoCancel);
                cancel.Visibility = Show(value == MessageBoxButton.OKCancel || value == MessageBoxButton.YesNoCancel);
            }
        }

        public DialogType DialogType
        {
            get => dialogType;
            set
            {
                dialogType = value;
                logo.Text = value == DialogType.Question ? "?" : value == DialogType.Warning || value == DialogType.Error ? "!" : "i";
                logo.Visibility = Show(value != DialogType.None);
            }
        }

        private static Visibility Show(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

        private void OnAccept(object sender, RoutedEventArgs e) => DialogResult = true;

        private void OnRefuse(object sender, RoutedEventArgs e) => DialogResult = false;

        private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = buttons == MessageBoxButton.OKCancel ? false : null;
    }
}
