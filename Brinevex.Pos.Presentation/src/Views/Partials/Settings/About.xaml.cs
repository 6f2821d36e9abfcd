/*
 * Settings page that shows the entry assembly's version and answers ISettingsPlugin with fixed
 * values: saving always succeeds, and it never asks for a restart or reports a changed data
 * connection.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using System.Reflection;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// The program's version, and the plugins of the "SystemSettings" region (updates, database
    /// location).
    /// </summary>
    public partial class About : UserControl, ISettingsPlugin
    {
        public About()
        {
            InitializeComponent();

            // Null when there is no entry assembly or no version, leaving the text empty.
            tbVersion.Text = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
        }

        public string DisplayName => TranslationService.GetTranslation("Settings.About");

        public int DisplayIndex => 0;

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
        }

        public bool Save() => true;

        public void Close()
        {
        }
    }
}
