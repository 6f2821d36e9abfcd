/*
 * Settings page whose code-behind only loads its XAML and names itself with the translated
 * "Settings.Basic" text.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// General settings of the program.
    /// </summary>
    public partial class BasicSettings : ApplicationSettingsPage
    {
        public BasicSettings()
        {
            InitializeComponent();
        }

        public override string DisplayName => TranslationService.GetTranslation("Settings.Basic");
    }
}
