using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Print.ViewModels
{
    /// <summary>
    /// The print settings screen: the printer selection whose settings are open, the settings of
    /// its printer (type, font size) that the flyout edits, and the module's Config, which Save
    /// writes with every printer's settings opened.
    /// </summary>
    public class PrintSettingsViewModel : Brinevex.Pos.ViewModels.PrintSettingsViewModel
    {
        private readonly Dictionary<PosPrinterSelectionConfiguration, PosPrinterSettings> opened = new Dictionary<PosPrinterSelectionConfiguration, PosPrinterSettings>();
        private PosPrinterSelectionConfiguration _configuration;

        public PrintSettingsViewModel()
        {
            EventAggregator.Instance.GetEvent<TestPrinterCommandEvent>().Subscribe(OnTestPrinterCommand);
        }

        public PosPrinterSelectionConfiguration Configuration
        {
            get => _configuration;
            set
            {
                _configuration = value;

                // A selection's printer settings are read once, the stored ones or the defaults.
                if (value != null && !opened.ContainsKey(value))
                {
                    opened[value] = (value.Selection?.Id == null ? null : BrinevexContainer.Resolve<IPrinterProviderService>()?.GetPosPrinter(value.Selection)) ?? PosPrinterSettings.Default;
                }

                OnPropertyChanged(nameof(Configuration));
                OnPropertyChanged(nameof(PrinterSettings));
                OnPropertyChanged(nameof(SelectionHandlesCashDrawer));
            }
        }

        public PosPrinterSettings PrinterSettings => Configuration == null ? null : opened[Configuration];

        /// <summary>
        /// The cash drawer opens through the receipt printer only, so only its selection shows the
        /// cash drawer tabs.
        /// </summary>
        public bool SelectionHandlesCashDrawer => Configuration?.Key == Constants.RECEIPT_PRINTER_KEY;

        /// <summary>
        /// Called after the page stored the selections: the printer settings of each stored one
        /// are saved with it.
        /// </summary>
        public bool Save()
        {
            foreach (var item in opened.Where(x => x.Key.Selection?.Id != null))
            {
                item.Value.PrinterName = item.Key.Selection.PrinterName;
                BrinevexContainer.Resolve<IPrinterProviderService>().Save(item.Key.Selection, item.Value);
            }

            Configuration<Config>.Instance.Save();
            return true;
        }

        /// <summary>
        /// A printer settings tab's Test (the cash drawer's) sends its command to the printer chosen
        /// for the opened selection.
        /// </summary>
        private void OnTestPrinterCommand(string command)
        {
            new GenericTextPrinter(new PosPrinterSettings { PrinterName = Configuration.Selection.PrinterName }).Execute(command);
        }

        protected override void OnDisposing()
        {
            EventAggregator.Instance.GetEvent<TestPrinterCommandEvent>().Unsubscribe(OnTestPrinterCommand);
            base.OnDisposing();
        }
    }
}
