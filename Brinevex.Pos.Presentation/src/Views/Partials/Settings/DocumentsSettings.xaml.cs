/*
 * Settings plugin whose save passes straight to the DocumentsSettingsViewModel in its DataContext;
 * the other ISettingsPlugin members give fixed answers with no restart and no data connection
 * change.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.ViewModels;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// Numbering of documents.
    /// </summary>
    public partial class DocumentsSettings : UserControl, ISettingsPlugin
    {
        public DocumentsSettings()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("Settings.Documents");

        public int DisplayIndex => 0;

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
        }

        /// <summary>
        /// Reports success whenever the view model's Save returns; the DataContext must be that
        /// view model or the cast throws.
        /// </summary>
        public bool Save()
        {
            ((DocumentsSettingsViewModel)DataContext).Save();
            return true;
        }

        public void Close()
        {
        }
    }
}
