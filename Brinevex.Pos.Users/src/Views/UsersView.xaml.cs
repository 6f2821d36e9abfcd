/*
 * Lists users and opens a flyout editor to add or change one. New starts from an empty User, and
 * Edit starts from a clone of the selected row. The UserChanged handler detaches itself, updates
 * the list unless the edit was cancelled, and hides the flyout, so each opening gets exactly one
 * reply.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Presentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Users.Views
{
    /// <summary>
    /// The list of users; a user is created or edited in the flyout (IUserView) on a copy, so a
    /// cancelled edit leaves the list unchanged.
    /// </summary>
    public partial class UsersView : UserControl, IUsersPlugin
    {
        public UsersView()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Management.Users");

            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, (s, e) => OpenUserView(new User(), EditMode.New)));
            // Edit needs both a selected row and the view model's permission; the double-click
            // handler checks the same pair before editing.
            CommandBindings.Add(new CommandBinding(CustomCommands.Edit, (s, e) => EditSelectedItem(), (s, e) => e.CanExecute = viewModel.SelectedItem != null && viewModel.CanEdit()));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, (s, e) => viewModel.Refresh()));
        }

        public string DisplayName { get; }

        public int DisplayIndex => 0;

        public void Initialize()
        {
        }

        public void Close()
        {
            this.ClearCommandAndInputBindings();
            viewModel.Dispose();
        }

        private void OnDataGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.SelectedItem != null && viewModel.CanEdit())
            {
                EditSelectedItem();
            }
        }

        private void EditSelectedItem()
        {
            OpenUserView((User)viewModel.SelectedItem.Clone(), EditMode.Edit);
        }

        private void OpenUserView(User user, EditMode mode)
        {
            var userView = BrinevexContainer.GetInstance<IUserView>();

            userView.User = user;
            userView.EditMode = mode;
            userView.UserChanged += OnUserChanged;

            View.FlyoutContent = userView;
            // A new user has no name yet, so the title falls back to a translated caption.
            View.FlyoutTitle = mode == EditMode.New ? TranslationService.GetTranslation("Management.Users.New") : user.FullName;
            View.Flyout.Show();
        }

        /// <summary>
        /// The handler first detaches from the editor that raised it, so a later event from that
        /// editor does not run this code again.
        /// </summary>
        private void OnUserChanged(object sender, UserChangedEventArgs e)
        {
            ((IUserView)sender).UserChanged -= OnUserChanged;

            if (!e.IsCanceled)
            {
                // A new user has no row yet, so the whole list is reloaded; an edited user instead
                // replaces its existing row.
                if (e.EditMode == EditMode.New)
                {
                    viewModel.Refresh();
                }
                else
                {
                    viewModel.UpdateItem(e.User);
                }
            }

            View.Flyout.Hide();
        }
    }
}
