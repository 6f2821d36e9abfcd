/*
 * Supplies the print-stations panel for printer selection. It reports a translated display name
 * and exposes the configurations held by its view model. Saving is forwarded to that view model,
 * while initialization does nothing and validation always passes.
 */
namespace Brinevex.Pos.Print.Stations.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Brinevex.Pos.Core;
    using Brinevex.Pos.Print.Stations.ViewModels;
    using System.Collections.Generic;
    using Brinevex.Pos.Core.Models;
    using Brinevex.Pos.Print.Stations.Models;
    using Brinevex.Common.Text;

    /// <summary>
    /// Interaction logic for PrintStationsPrinterSettings.xaml
    /// </summary>
    [MinVersion(PrintStationsModule.Version)]
    public partial class PrintStationsPrinterSettings : UserControl, IPrinterSelectionPlugin
    {
        public PrintStationsPrinterSettings()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation("label_print_stations");

        public int DisplayIndex => 0;

        public IEnumerable<PosPrinterSelectionConfiguration> Configurations => this.viewModel.Configurations;

        public void Initialize()
        {
        }

        public bool Save()
        {
            return viewModel.Save();
        }

        /// <summary>
        /// Always succeeds with a null message, so this panel never rejects input.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;

            return true;
        }
    }
}
