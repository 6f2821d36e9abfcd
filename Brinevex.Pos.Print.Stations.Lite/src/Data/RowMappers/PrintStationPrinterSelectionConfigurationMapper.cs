/*
 * Builds one configuration for each joined row by reading columns by ordinal. Columns 0 and 1 fill
 * the station, and columns 2 to 5 fill the printer selection.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Print.Stations.Models;
using System.Data.SQLite;

namespace Brinevex.Pos.Print.Stations.Lite.Data.RowMappers
{
    class PrintStationPrinterSelectionConfigurationMapper : IRowMapper<PrintStationPrinterSelectionConfiguration>
    {
        /// <summary>
        /// Column positions must follow the repository's configuration query. Only PrinterName is
        /// read as nullable, and column 3 supplies both Selection.Key and the configuration's own
        /// Key.
        /// </summary>
        public PrintStationPrinterSelectionConfiguration Map(SQLiteDataReader record)
        {
            var config = new PrintStationPrinterSelectionConfiguration
            {
                PrintStation = new PrintStation
                {
                    Id = record.GetValue(0),
                    Name = record.GetString(1)
                },                
                Selection = new PosPrinterSelection
                {
                    Id = record.GetValue(2),
                    Key = record.GetString(3),
                    PrinterName = record.GetNullableString(4),
                    IsEnabled = record.GetBoolean(5)
                }
            };

            // Set key again, to make sure it matches
            config.Key = record.GetString(3);

            return config;
        }
    }
}
