/*
 * Maps one SQLite row to a PosPrinterSelection: id, key, optional printer name and enabled flag.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class PrinterSelectionRowMapper : IRowMapper<PosPrinterSelection>
    {
        public PosPrinterSelection Map(SQLiteDataReader record)
        {
            // Key is read with GetString, unlike PrinterName, so it is expected to be present on
            // every row.
            return new PosPrinterSelection()
            {
                Id = record.GetValue(0),
                Key = record.GetString(1),
                PrinterName = record.GetNullableString(2),
                IsEnabled = record.GetBoolean(3)
            };
        }
    }
}
