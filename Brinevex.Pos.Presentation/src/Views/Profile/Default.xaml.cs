/*
 * Profile page that saves the user's profile. The Save command copies both password boxes into the
 * UserProfileViewModel and then calls SaveProfile, and Return in the password box moves focus to
 * the confirmation box.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.Presentation.Views.Partials;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Profile
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : BrinevexPage
    {
        /// <summary>
        /// Null when DataContext is not a UserProfileViewModel.
        /// </summary>
        private UserProfileViewModel ViewModel => this.DataContext as UserProfileViewModel;

        public Default()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // PasswordBox values are read here at save time, because Password is not a bindable
            // property.
            ViewModel.Password = this.passwordBox.Password;
            ViewModel.PasswordConfirmation = this.passwordConfirmBox.Password;

            this.ViewModel.SaveProfile();
        }

        private void OnPasswordPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && e.Key == Key.Return)
            {
                // Marked handled, so Return only moves focus and goes no further.
                e.Handled = true;
                Keyboard.Focus(this.passwordConfirmBox);
            }
        }
    }
}
