/*
 * Builds one configuration per row of the register configuration query, reading columns by
 * position. Columns 0–1 fill the print station and 2–5 the printer selection. Column 3 serves both
 * as the selection's Key and the configuration's own Key. Only the printer name column is read as
 * nullable.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;
using System.Data;

namespace Brinevex.Pos.Print.Stations.Pro.Data.RowMappers
{
    internal class PrintStationPrinterSelectionConfigurationMapper : IRowMapper<PrintStationPrinterSelectionConfiguration>
    {
        public PrintStationPrinterSelectionConfiguration Map(IDataRecord record)
        {
            return new PrintStationPrinterSelectionConfiguration()
            {
                PrintStation = new PrintStation()
                {
                    Id = record.GetValue(0),
                    Name = record.GetString(1)
                },
                Selection = new PosPrinterSelection()
                {
                    Id = record.GetValue(2),
                    Key = record.GetString(3),
                    PrinterName = record.GetNullableString(4),
                    IsEnabled = record.GetBoolean(5)
                },
                Key = record.GetString(3)
            };
        }
    }
}
