/*
 * Settings page plugin that shows the customer display options under a translated tab name. Its
 * Save forwards to the view model held in DataContext and always reports success. Close and
 * Initialize do nothing.
 */
using Brinevex.Pos.CustomerDisplay.ViewModels;
using Brinevex.Pos.Common;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using System.Windows.Controls;

namespace Brinevex.Pos.CustomerDisplay.Views
{
    /// <summary>
    /// Interaction logic for CustomerDisplaySettings.xaml
    /// </summary>
    public partial class CustomerDisplaySettings : UserControl, ISettingsPlugin
    {
        public CustomerDisplaySettings()
        {
            InitializeComponent();

            this.DisplayName = TranslationService.GetTranslation("CustomerDisplay.Settings");
        }

        public string DisplayName { get; }

        public int DisplayIndex { get; }

        public bool IsRestartRequired { get; }

        public bool IsDataConnectionChanged { get; }

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// DataContext must be a CustomerDisplaySettingsViewModel; otherwise vm is null and the
        /// call throws NullReferenceException.
        /// </summary>
        public bool Save()
        {
            var vm = this.DataContext as CustomerDisplaySettingsViewModel;

            vm.Save();

            return true;
        }
    }
}
