/*
 * Shows a license-expiring warning with a caller-supplied message and an optional title, and
 * focuses the OK button once loaded. A toggle writes a date one month after the expiry into shared
 * configuration and saves it immediately, so the grace-period warning stays hidden until then.
 * Clearing the toggle removes that date, and continuing sets a true dialog result.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Brinevex.Networking.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseExpiringDialog.xaml
    /// </summary>
    public partial class LicenseExpiringDialog : ModalDialog
    {
        /// <summary>
        /// Kept only to work out the postponement date when the toggle changes.
        /// </summary>
        private DateTime expiredAt;

        public LicenseExpiringDialog(string message, DateTime expiredAt)
        {
            InitializeComponent();

            this.tbMessage.Text = message;

            this.expiredAt = expiredAt;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so the message and expiry are set before the
        /// title is overwritten.
        /// </summary>
        public LicenseExpiringDialog(string message, DateTime expiredAt, string title) : this(message, expiredAt)
        {
            this.tbTitle.Text = title;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnOk.Focus();

                System.Windows.Input.Keyboard.Focus(btnOk);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public override bool AllowBackdrop
        {
            get
            {
                return false;
            }
        }

        #region Methods

        private void OnContinue(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OnHideCheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and Value requires the toggle to be in a definite checked or
            // unchecked state.
            this.PostponeMessage(((ToggleButton)sender).IsChecked.Value);
        }

        /// <summary>
        /// Postones message by a month.
        /// </summary>
        /// <param name="shouldPostone">If true, message will be postponed.</param>
        private void PostponeMessage(bool shouldPostone)
        {
            // AddMonths clamps to the last valid day, so an expiry on the 31st before a 30-day
            // month yields the 30th. Unchecking stores null.
            Configuration<Config>.Instance.HideGracePeriodWarningUntil =
                shouldPostone ? this.expiredAt.AddMonths(1) : (DateTime?)null;

            // Saved on every toggle rather than when the dialog closes.
            Configuration<Config>.Instance.Save();
        }

        #endregion
    }
}
