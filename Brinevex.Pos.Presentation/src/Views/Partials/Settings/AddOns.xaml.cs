/*
 * A WPF user control that serves as the add-ons page in settings: its title comes from the
 * translation service, its index of zero places it first, and it never requires a restart, never
 * reports a changed data connection and always allows saving after one.
 */
using System;
using System.Windows.Controls;
using Brinevex.Pos.Common;
using Brinevex.Pos.Presentation;
using Brinevex.Pos.Core;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Presentation.Views.Partials.Settings
{
    /// <summary>
    /// Interaction logic for AddOns.xaml
    /// </summary>
    public partial class AddOns : UserControl, ISettingsPlugin
    {
        public AddOns()
        {
            InitializeComponent();
        }

        public string DisplayName
        {
            // The translation is looked up again on every read rather than stored once when the
            // control is built.
            get { return TranslationService.GetTranslation("Settings.AddOns"); }
        }

        public int DisplayIndex
        {
            get { return 0; }
        }

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
                     
        }

        public bool Save()
        {
            throw new System.NotImplementedException("Save printers settings to registered PrintService");
        }

        public void Close()
        {

        }
    }
}
