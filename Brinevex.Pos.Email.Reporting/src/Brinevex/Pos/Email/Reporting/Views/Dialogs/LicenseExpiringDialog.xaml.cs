/*
 * A modal dialog without a backdrop that shows a message and, with the second constructor, a
 * title; it puts keyboard focus on its OK button once loaded. Its check box sets or clears a date
 * in the shared configuration until which the grace-period warning is hidden, and saves it at
 * once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Common.Text;
using System.Windows.Threading;
using Brinevex.Pos.Core;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Pos.Email.Reporting.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseExpiringDialog.xaml
    /// </summary>
    public partial class LicenseExpiringDialog : ModalDialog
    {
        public LicenseExpiringDialog(string message, DateTime expiredAt)
        {
            this.InitializeComponent();

            this.MessageText.Text = message;
            this._expiredAt = expiredAt;
            this.Loaded += OnLoaded;
        }

        public LicenseExpiringDialog(string message, DateTime expiredAt, string title)
            : this(message, expiredAt)
        {
            this.tbTitle.Text = title;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.OkButton.Focus();
                Keyboard.Focus(OkButton);
            }), DispatcherPriority.Input);
        }

        public override bool AllowBackdrop => false;

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private DateTime _expiredAt;

        private void OnHideTextChanged(object sender, RoutedEventArgs e)
        {
            HandleHideTextChanged(((ToggleButton)sender).IsChecked.Value);
        }

        private void HandleHideTextChanged(bool value)
        {
            // Checking stores the expiry plus one month; AddMonths clamps the day, so day 31 of a
            // month followed by a 30-day month becomes day 30. Unchecking stores null.
            Configuration<Config>.Instance.HideGracePeriodWarningUntil = value ? (DateTime?)_expiredAt.AddMonths(1) : null;

            Configuration<Config>.Instance.Save();
        }
    }
}
