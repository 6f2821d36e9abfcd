using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    public class PrintSettingsViewModel : ViewModelBase
    {
        private IEnumerable<string> _printers;
        public IEnumerable<string> Printers
        {
            get => _printers;
            set
            {
                _printers = value;
                OnPropertyChanged(nameof(Printers));
            }
        }

        /// <summary>
        /// The printers to choose from are those that the printer providers (the system's printers
        /// and any module's) list.
        /// </summary>
        public PrintSettingsViewModel()
        {
            Printers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IPrinterProvider>().SelectMany(x => x.Printers).ToList();
        }
    }
}
