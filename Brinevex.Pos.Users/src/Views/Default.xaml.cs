/*
 * Fills the tab control once, in the constructor, from the plugins the ItemsLocator finds, sorted
 * by DisplayIndex so lower values come first; each tab header is the plugin's DisplayName and its
 * content is the plugin itself. Close later walks those same tabs to close each plugin, and one
 * icon geometry is shared by every instance.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Core;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brinevex.Pos.Users.Views
{
    /// <summary>
    /// The users tab of the management screen; it shows each IUsersPlugin (the users and the
    /// security keys) as a tab of its own.
    /// </summary>
    [AccessKey("Management.Users")]
    public partial class Default : UserControl, IManagementPlugin
    {
        private static readonly Geometry icon = Geometry.Parse("M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z");

        static Default()
        {
            // Freezing makes the static geometry read-only, so one instance can be shared by every
            // view and thread.
            icon.Freeze();
        }

        public Default()
        {
            InitializeComponent();

            DisplayName = TranslationService.GetTranslation("Management.Users");

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                foreach (var plugin in BrinevexContainer.Resolve<ItemsLocator>().GetItems<IUsersPlugin>().OrderBy(x => x.DisplayIndex))
                {
                    tabControl.Items.Add(new TabItem { Header = plugin.DisplayName, Content = plugin });
                }
            }
        }

        public int DisplayIndex => 800;

        public string DisplayName { get; }

        public object Icon => icon;

        public void Close()
        {
            // OfType skips any tab whose content is not an IUsersPlugin.
            foreach (var plugin in tabControl.Items.Cast<TabItem>().Select(x => x.Content).OfType<IUsersPlugin>())
            {
                plugin.Close();
            }
        }

        public void Initialize()
        {
        }
    }
}
