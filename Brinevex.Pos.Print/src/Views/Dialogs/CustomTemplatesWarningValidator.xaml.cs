using Brinevex.Pos.Presentation.Views.Dialogs;
using System.Windows;

namespace Brinevex.Pos.Print.Views.Dialogs
{
    /// <summary>
    /// Warns that the user's own templates may not suit the new version; the result tells whether
    /// the upgrade goes ahead.
    /// </summary>
    public partial class CustomTemplatesWarningValidator : ModalDialog
    {
        public override bool AllowBackdrop => false;

        public CustomTemplatesWarningValidator()
        {
            InitializeComponent();
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
