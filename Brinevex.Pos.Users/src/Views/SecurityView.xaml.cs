/*
 * Hosts the security view model as a users plugin: Save and Refresh are forwarded to the view
 * model, and closing removes the bindings and then disposes the view model.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common.Extensions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Users.Views
{
    /// <summary>
    /// The access level each security key requires, grouped by section.
    /// </summary>
    public partial class SecurityView : UserControl, IUsersPlugin
    {
        public SecurityView()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Users.Security");

            // No CanExecute handler is given, so WPF treats both commands as always enabled.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (s, e) => viewModel.Save()));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, (s, e) => viewModel.Refresh()));
        }

        public string DisplayName { get; }

        public int DisplayIndex => 10;

        public void Initialize()
        {
        }

        public void Close()
        {
            this.ClearCommandAndInputBindings();
            viewModel.Dispose();
        }
    }
}
