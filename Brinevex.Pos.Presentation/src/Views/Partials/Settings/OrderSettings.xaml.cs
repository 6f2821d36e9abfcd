/*
 * Settings page whose title is looked up through the translation service under the key
 * "Settings.Order"; the page content itself comes from its XAML.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// Settings of sales and orders.
    /// </summary>
    public partial class OrderSettings : ApplicationSettingsPage
    {
        public OrderSettings()
        {
            InitializeComponent();
        }

        public override string DisplayName => TranslationService.GetTranslation("Settings.Order");
    }
}
