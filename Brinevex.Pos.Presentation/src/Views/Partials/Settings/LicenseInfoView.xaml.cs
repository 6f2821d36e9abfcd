/*
 * Binds the view to the licence data once, in the constructor, and answers ISettingsPlugin with
 * fixed values, so saving does nothing and always succeeds.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Realm.Client;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// The licence of this point of sale, as read from its licence file.
    /// </summary>
    public partial class LicenseInfoView : UserControl, ISettingsPlugin
    {
        public LicenseInfoView()
        {
            InitializeComponent();

            // With no licence loaded, the DataContext is null and the bound fields stay empty.
            DataContext = LicenseManager.License?.Data;
        }

        public string DisplayName => TranslationService.GetTranslation("Settings.License");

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
