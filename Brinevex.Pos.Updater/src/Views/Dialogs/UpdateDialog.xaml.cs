/*
 * Code-behind for the dialog that offers a downloaded update, mapped as the IUpdateDialog
 * implementation. Setting Version fills in the current and new version texts. Run closes with a
 * true result, skip stores the version as SkipVersion so that timed check-ins pass over it, and
 * cancel closes without a result.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System.Reflection;
using Brinevex.Pos.Common.Views;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brinevex.Pos.Updater.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateDialog.xaml
    /// </summary>
    [MapType(typeof(IUpdateDialog))]
    public partial class UpdateDialog : ModalDialog, IUpdateDialog
    {
        private string _version;

        public UpdateDialog()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Queued at Loaded priority so the run button gets focus after the dialog's own loading
        /// work; AutoFocusFirstElement returns false to opt out of focusing the first element.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                btnRunUpdate.Focus();
                Keyboard.Focus(btnRunUpdate);
            }), DispatcherPriority.Loaded);
        }

        private void OnSkipUpdate(object sender, RoutedEventArgs e)
        {
            // The stored string is compared textually with the server's version string at each
            // timed check-in.
            Config.Instance.SkipVersion = Version;
            Config.Instance.Save();
            DialogResult = null;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnRunUpdate(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public override bool AutoFocusFirstElement
        {
            get
            {
                return false;
            }
        }

        public override bool AllowBackdrop
        {
            get
            {
                return true;
            }
        }

        public string Version {
            get
            {
                return _version;
            }
            set
            {
                _version = value;

                txtCurrentVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();
                txtNewVersion.Text = Version;
            }
        }
    }
}
