/*
 * A user control placed in the PrintSettings region as an embedded settings plugin. Close and
 * Initialize do nothing, and saving is passed to the view model in its DataContext.
 */
using System.Windows.Controls;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.EInvoice.Ksa.ViewModels;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Modularity;

namespace Brinevex.Pos.EInvoice.Ksa.Views
{
    [Region("PrintSettings")]
    public partial class Settings : UserControl, IEmbeddedSettingsPlugin
    {
        public Settings()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("EInvoice.Settings");
        public int DisplayIndex => 50;
        public void Close()
        {
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            ((SettingsViewModel)DataContext).Save();

            // Always reports success; any exception from the view model's Save propagates instead.
            return true;
        }
    }
}
