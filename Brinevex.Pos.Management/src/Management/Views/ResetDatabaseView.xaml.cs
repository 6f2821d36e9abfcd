/*
 * Supplies a tab for the "Company" region with a translated caption and a fixed DisplayIndex of
 * 10000, and copies the admin password box into the view model on every change.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Brinevex.Management.Views
{
    [Brinevex.Modularity.Infrastructure.Region("Company")]
    public partial class ResetDatabaseView : UserControl, Brinevex.Modularity.IVisualPlugin
    {
        public ResetDatabaseView()
        {
            this.InitializeComponent();

            this.DisplayName = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company.Reset");
        }

        public string DisplayName { get; private set; }

        public int DisplayIndex
        {
            get
            {
                return 10000;
            }
        }

        public void Initialize()
        {
            //NOP
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so each change is
        /// pushed to the view model here.
        /// </summary>
        private void OnPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            this.viewModel.Password = this.adminPasswordBox.Password;
        }
    }
}
