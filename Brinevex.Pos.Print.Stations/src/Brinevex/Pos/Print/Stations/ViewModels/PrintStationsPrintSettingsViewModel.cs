using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;

namespace Brinevex.Pos.Print.Stations.ViewModels
{
    /// <summary>
    /// The printer of each print station in the printer settings: a station keeps its stored
    /// selection, and one without gets a new selection whose key names the station. The settings
    /// page stores the selections before it calls <see cref="Save"/>.
    /// </summary>
    public class PrintStationsPrintSettingsViewModel
    {
        private readonly IPrintStationService service = BrinevexContainer.Resolve<IPrintStationService>();

        public PrintStationsPrintSettingsViewModel()
        {
            var stored = service?.GetPrintStationPrinterSelectionConfigurations().ToList() ?? new List<PrintStationPrinterSelectionConfiguration>();

            foreach (var station in service?.GetPrintStations() ?? Enumerable.Empty<PrintStation>())
            {
                var configuration = stored.FirstOrDefault(x => Equals(x.PrintStation.Id, station.Id))
                    ?? new PrintStationPrinterSelectionConfiguration { PrintStation = station, Key = "PrintStation." + station.Id, Selection = new PosPrinterSelection { Key = "PrintStation." + station.Id } };

                configuration.DisplayName = station.Name;
                configuration.SupportedPrinterTypes = new[] { PosPrinterType.EscPos, PosPrinterType.POS58, PosPrinterType.POS80 };
                Configurations.Add(configuration);
            }
        }

        public List<PrintStationPrinterSelectionConfiguration> Configurations { get; } = new List<PrintStationPrinterSelectionConfiguration>();

        public bool Save()
        {
            service?.SavePrintStationPrinterSelectionConfiguration(Configurations);

            return true;
        }
    }
}
