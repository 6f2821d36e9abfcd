using System.Collections.Generic;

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

        public PrintSettingsViewModel()
        {
        }
    }
}
