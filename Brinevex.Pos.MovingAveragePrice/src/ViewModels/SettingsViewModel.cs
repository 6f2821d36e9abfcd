/*
 * Edits the moving-average enabled flag: outside design mode the constructor copies it from the
 * resolved service, IsEnabled holds the pending value without change notification, and Save writes
 * it back to the service.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.MovingAveragePrice.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public bool IsEnabled { get; set; }

        public SettingsViewModel()
        {
            if (!IsInDesignMode)
            {
                IsEnabled = BrinevexContainer.Resolve<IMovingAveragePriceService>().IsMovingAveragePriceEnabled;
            }
        }

        public void Save()
        {
            BrinevexContainer.Resolve<IMovingAveragePriceService>().IsMovingAveragePriceEnabled = IsEnabled;
        }
    }
}
