/*
 * Adds a settings panel to the "ProductsSettings" region at index 200. Close and Initialize do
 * nothing, and Save hands the work to the SettingsViewModel in the DataContext.
 */
using System.Windows.Controls;
using Brinevex.Pos.Common;
using Brinevex.Pos.MovingAveragePrice.ViewModels;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.MovingAveragePrice.Views
{
    /// <summary>
    /// Interaction logic for MovingAveragePriceSettings.xaml
    /// </summary>
    [Plugin]
    [Region("ProductsSettings", Index = 200)]
    public partial class MovingAveragePriceSettings : UserControl, ISettingsPartialPlugin
    {
        /// <summary>
        /// Yields null when the DataContext is not a SettingsViewModel.
        /// </summary>
        private SettingsViewModel ViewModel => DataContext as SettingsViewModel;

        public MovingAveragePriceSettings()
        {
            InitializeComponent();
        }

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        public bool Save()
        {
            // Requires the DataContext to be a SettingsViewModel, and Save then reports success in
            // every case.
            ViewModel.Save();

            return true;
        }
    }
}
