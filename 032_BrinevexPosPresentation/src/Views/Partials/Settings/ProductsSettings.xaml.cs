using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// Settings of products on the sales screen.
    /// </summary>
    public partial class ProductsSettings : UserControl, ISettingsPlugin
    {
        public ProductsSettings()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("Settings.Products");

        public int DisplayIndex => 0;

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
        }

        /// <summary>
        /// The page edits the application settings in place; saving writes them.
        /// </summary>
        public bool Save()
        {
            ApplicationData.Instance.Save();
            return true;
        }

        public void Close()
        {
        }
    }
}
