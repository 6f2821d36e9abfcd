/*
 * A modal dialog without a backdrop that puts keyboard focus on its OK button once loaded. Its
 * check box sets HideLicenseErrorMessage on the shared configuration and saves it at once, whether
 * or not OK is pressed afterwards.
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
    /// Interaction logic for LicenseExpirationDialog.xaml
    /// </summary>
    public partial class LicenseExpirationDialog : ModalDialog
    {
        public LicenseExpirationDialog()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            // The handler detaches itself so this runs on the first load only, and focus is queued
            // at Input priority so it is applied after loading completes.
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

        private void OnHideTextChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws InvalidOperationException if the toggle is in its null,
            // indeterminate state.
            HandleHideTextChanged(((ToggleButton)sender).IsChecked.Value);
        }

        private void HandleHideTextChanged(bool value)
        {
            Configuration<Config>.Instance.HideLicenseErrorMessage = value;

            Configuration<Config>.Instance.Save();
        }
    }
}
