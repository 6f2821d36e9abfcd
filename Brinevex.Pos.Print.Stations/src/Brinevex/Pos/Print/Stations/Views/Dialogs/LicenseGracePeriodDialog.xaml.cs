/*
 * Shows a modal license grace-period message with an OK button and a checkbox that suppresses the
 * warning. The constructor stores the expiry and hooks Loaded, which queues focus onto OK;
 * toggling the checkbox writes a suppression date to the shared configuration and saves it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;

namespace Brinevex.Pos.Print.Stations.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseGracePeriodDialog.xaml
    /// </summary>
    public partial class LicenseGracePeriodDialog : ModalDialog
    {
        private DateTime expiredAt;

		public LicenseGracePeriodDialog(string message, DateTime expiredAt)
		{
			InitializeComponent();

            tbMessage.Text = message;
            this.expiredAt = expiredAt;
			
            Loaded += LicenseGracePeriodDialog_Loaded;
		}

        /// <summary>
        /// The title goes on the first line, above the message.
        /// </summary>
        public LicenseGracePeriodDialog(string message, DateTime expiredAt, string title)
            : this(title + Environment.NewLine + message, expiredAt)
        {
        }

        void LicenseGracePeriodDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so focus is queued only once, even if Loaded fires again.
            Loaded -= LicenseGracePeriodDialog_Loaded;

            // Input priority defers the focus call until after the Loaded handler returns.
            this.Dispatcher.BeginInvoke(new Action(DelayedFocus), System.Windows.Threading.DispatcherPriority.Input);
        }

        public override bool AllowBackdrop
        {
            get
            {
                return false;
            }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the modal dialog.
            DialogResult = true;
        }

        private void HideWarningUntilChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so this cast throws if the toggle is indeterminate.
            UpdateSettings((bool)((ToggleButton)sender).IsChecked);
        }

        private void UpdateSettings(bool value)
        {
            // Checked stores expiry plus one month (AddMonths clamps, so a 31st followed by a
            // 30-day month gives the 30th); unchecked clears it.
            Configuration<Config>.Instance.HideGracePeriodWarningUntil = value ? (DateTime?)expiredAt.AddMonths(1) : null;

            Configuration<Config>.Instance.Save();
        }

        private void DelayedFocus()
        {
            btnOk.Focus();
            Keyboard.Focus(btnOk);
        }
    }
}
