using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print.ViewModels
{
    /// <summary>
    /// The print settings screen: the printer selection whose settings are open, and the module's
    /// Config, which Save writes.
    /// </summary>
    public class PrintSettingsViewModel : Brinevex.Pos.ViewModels.PrintSettingsViewModel
    {
        private PosPrinterSelectionConfiguration _configuration;

        public PosPrinterSelectionConfiguration Configuration
        {
            get => _configuration;
            set
            {
                _configuration = value;
                OnPropertyChanged(nameof(Configuration));
                OnPropertyChanged(nameof(SelectionHandlesCashDrawer));
            }
        }

        /// <summary>
        /// The cash drawer opens through the receipt printer only, so only its selection shows the
        /// cash drawer tabs.
        /// </summary>
        public bool SelectionHandlesCashDrawer => Configuration?.Key == Constants.RECEIPT_PRINTER_KEY;

        public bool Save()
        {
            Configuration<Config>.Instance.Save();
            return true;
        }
    }
}
