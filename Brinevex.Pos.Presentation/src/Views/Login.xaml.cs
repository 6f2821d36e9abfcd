/*
 * The sign-in page. Once per type, it resolves the first "Logo" media provider and initializes it
 * if it is pluggable. Each instance then adjusts its buttons to the current workflow, sets up the
 * logo area, and clears the password box while showing the workflow's stored error message.
 * Entering a password writes it into the current workflow's "Password" variable and continues
 * through the WorkflowViewModel held in DataContext. Reset continues with "ResetPassword", and
 * cancel aborts the workflow.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation.Views.Dialogs;
using Brinevex.Pos.Presentation.Views.Partials.Settings;
using Brinevex.Pos.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Brinevex.Pos.Presentation.Views
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : BrinevexPage
    {
        /// <summary>
        /// Shared by every instance and set once in the static constructor; null when no "Logo"
        /// item is found.
        /// </summary>
        private static readonly IMediaProvider mediaProvider;

        static Login()
        {
            // FirstOrDefault gives null when no provider is registered, and Initialize runs only
            // for a provider that implements IPluggable.
            mediaProvider = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IMediaProvider>("Logo").FirstOrDefault();
            (mediaProvider as IPluggable)?.Initialize();
        }

        public Login()
        {
            InitializeComponent();

            // When no workflow is current, the null-conditional comparison below is false and the
            // else branch runs.
            var workflow = BrinevexContainer.Resolve<WorkflowExecutor>().Current;

            // Opening the sign-in page ends any current session by dropping the stored User; shown
            // to authorize an action or to choose another user, it leaves the signed-in user.
            if (workflow?.Name == Constants.POS_APP_WORKFLOW_KEY)
            {
                Session.Remove<User>();
            }
            else
            {
                // Outside the app's sign-in workflow, the reset option is hidden and a cancel
                // button lets the user abort.
                resetPasswordButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Visible;
            }

            SetLogo();
            // Called here too, so the first display also clears the box and shows any error
            // message already set.
            Activate();
        }

        /// <summary>
        /// A wrong password requests this page again: it shows the error its check set.
        /// </summary>
        public override void Activate()
        {
            passwordBox.Clear();
            // Null when no workflow is current or no ErrorMessage variable is set, which leaves
            // the text empty.
            errorMessage.Text = BrinevexContainer.Resolve<WorkflowExecutor>().Current?.GetVariable<string>("ErrorMessage");
        }

        private void SetLogo()
        {
            // True both when no provider was found and when the provider has no data; logoPanel is
            // shown only then, and the logo only otherwise.
            var noLogo = mediaProvider?.Data == null;

            this.logoPanel.Visibility = noLogo ? Visibility.Visible : Visibility.Collapsed;

            if (!noLogo)
            {
                this.logo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The provider's data, or null when there is none.
        /// </summary>
        public object Logo => mediaProvider?.Data;

        /// <summary>
        /// The password is stored as a workflow variable before continuing, so the next workflow
        /// step can read it.
        /// </summary>
        private void OnPasswordEntered(object sender, RoutedEventArgs e)
        {
            ((WorkflowViewModel)this.DataContext).Executor.Current.SetVariable("Password", this.passwordBox.Password);
            ((WorkflowViewModel)this.DataContext).OnContinue();
        }

        /// <summary>
        /// Passes "ResetPassword" to OnContinue instead of continuing without an argument.
        /// </summary>
        private void OnResetPassword(object sender, RoutedEventArgs e)
        {
            ((WorkflowViewModel)this.DataContext).OnContinue("ResetPassword");
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ((WorkflowViewModel)this.DataContext).OnAbort();
        }
    }
}
