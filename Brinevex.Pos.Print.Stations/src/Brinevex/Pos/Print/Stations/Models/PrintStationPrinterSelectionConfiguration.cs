using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Print.Stations.Models
{
    /// <summary>
    /// The printer selection of a print station: its key is the operation that PrinterFactory
    /// looks the station's printer up by.
    /// </summary>
    public class PrintStationPrinterSelectionConfiguration : PosPrinterSelectionConfiguration
    {
        public PrintStation PrintStation { get; set; }
    }
}
