/*
 * Shows the management dashboard, tagged with the "Management.Dashboard" access key. It reloads
 * its view model whenever the Refresh navigation command reaches it. Its translated name and a
 * DisplayIndex of -1 describe it to the host, and Close clears its bindings before disposing the
 * view model.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Management.Core;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Brinevex.Pos.Management.Views
{
    [Pos.Core.AccessKey("Management.Dashboard")]
    public partial class Dashboard : System.Windows.Controls.UserControl, IManagementPlugin
    {
        public Dashboard()
        {
            this.InitializeComponent();

            _name = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Dashboard"); ;

            // No can-execute handler is given, so the binding always reports Refresh as enabled,
            // and any Refresh routed here reloads the data.
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, this.OnRefresh));
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.Reload();
        }

        public int DisplayIndex
        {
            get
            {
                return -1;
            }
        }

        public string DisplayName
        {
            get
            {
                return _name;
            }
        }

        private string _name;

        public void Close()
        {
            // Remove bindings and dispose - avoid memory leaks

            this.ClearCommandAndInputBindings();

            // Runs after the bindings are removed, so Refresh cannot call Reload on a disposed
            // view model.
            this.viewModel.Dispose();
        }

        public object Icon
        {
            get
            {
                return icon;
            }
        }

        public void Initialize()
        {
            //NOP
        }

        static Dashboard()
        {
            icon = Geometry.Parse("m 15,60 0,-45 45,0 45,0 0,45 0,45 -45,0 -45,0 0,-45 z m 40,0 0,-35 -15,0 -15,0 0,35 0,35 15,0 15,0 0,-35 z m 40,17.5 0,-17.5 -15,0 -15,0 0,17.5 0,17.5 15,0 15,0 0,-17.5 z m 0,-40 0,-12.5 -15,0 -15,0 0,12.5 0,12.5 15,0 15,0 0,-12.5 z");
            // Frozen so that the static geometry shared by all instances is read-only and usable
            // from any thread.
            icon.Freeze();
        }

        private static Geometry icon;
    }
}
