/*
 * A settings page placed in the "PrintSettings" region that gives the host a translated name and a
 * fixed index of 20; its close and initialize steps do nothing, and saving always reports success.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using System.Windows.Controls;
using Brinevex.Pos.Common;

namespace Brinevex.Pos.Print.Views
{
    [Region("PrintSettings")]
    public partial class PrintTemplateSettings : UserControl, IEmbeddedSettingsPlugin
    {
        public PrintTemplateSettings()
        {
            InitializeComponent();
        }

        public string DisplayName
        {
            get
            {
                // The name is looked up again on every read rather than cached.
                return TranslationService.GetTranslation("Settings.Print.Templates");
            }
        }

        public int DisplayIndex
        {
            get
            {
                return 20;
            }
        }

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            // Nothing is written here; true is returned unconditionally.
            return true;
        }
    }
}
