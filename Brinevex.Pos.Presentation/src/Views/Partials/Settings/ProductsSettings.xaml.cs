using Brinevex.Common.Text;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// Settings of products on the sales screen.
    /// </summary>
    public partial class ProductsSettings : ApplicationSettingsPage
    {
        public ProductsSettings()
        {
            InitializeComponent();
        }

        public override string DisplayName => TranslationService.GetTranslation("Settings.Products");
    }
}
