/*
 * Edits one user in a flyout. Each change in either password box pushes both entries into the view
 * model. Save is enabled only while the view model is valid. A successful save or a close raises
 * UserChanged so the host can act on it.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Users.Views
{
    /// <summary>
    /// Editor of one user. The password boxes feed the view model, which requires them for a new
    /// user only.
    /// </summary>
    [MapType(typeof(IUserView))]
    public partial class UserView : UserControl, IUserView
    {
        public UserView()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, (s, e) => e.CanExecute = viewModel.IsValid));
        }

        public event EventHandler<UserChangedEventArgs> UserChanged;

        public User User
        {
            get { return viewModel.User; }
            set { viewModel.User = value; }
        }

        public EditMode EditMode { get; set; }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Password = password.Password;
            viewModel.PasswordConfirmation = passwordConfirmation.Password;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // A failed save raises nothing, so the host keeps the flyout open with the entries as
            // typed.
            if (viewModel.Save() == true)
            {
                UserChanged?.Invoke(this, new UserChangedEventArgs { EditMode = EditMode, User = User });
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Closing is reported as cancelled, so the host drops the edited user instead of
            // applying it.
            UserChanged?.Invoke(this, new UserChangedEventArgs { EditMode = EditMode, User = User, IsCanceled = true });
        }
    }
}
