using Brinevex.Pos.Core;
using Brinevex.Pos.Common.Views;
using System.Windows;

namespace Brinevex.Pos.Presentation.Views.Dialogs
{
    /// <summary>
    /// The user's own template failed: Yes prints with the standard template, No or closing prints
    /// nothing.
    /// </summary>
    [MapType(typeof(ICustomTemplateErrorDialog))]
    public partial class CustomTemplateErrorDialog : ModalDialog, ICustomTemplateErrorDialog
    {
        public override bool AllowBackdrop => true;

        public CustomTemplateErrorDialog()
        {
            InitializeComponent();
        }

        private void OnAccept(object sender, RoutedEventArgs e) => DialogResult = true;

        private void OnRefuse(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
