using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents POS printer selection row mapper.
    /// </summary>
    public class PrinterSelectionRowMapper : IRowMapper<PosPrinterSelection>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        /// <returns>Model</returns>
        public PosPrinterSelection Map(IDataRecord record)
        {
            // Key is required and read with GetString, so a null key fails the read. PrinterName
            // may be null, which leaves the selection without a named printer.
            return new PosPrinterSelection
            {
                Id = record.GetValue(0),
                Key = record.GetString(1),
                PrinterName = record.GetNullableString(2),
                IsEnabled = record.GetBoolean(3)
            };
        }
    }
}
