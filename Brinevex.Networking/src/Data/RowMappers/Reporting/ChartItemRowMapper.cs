using Brinevex.Data;
using Brinevex.Pos.Core.Models.Reporting;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers.Reporting
{
    /// <summary>
    /// Represents chart item row mapper for reporting.
    /// </summary>
    public class ChartItemRowMapper : IRowMapper<ChartItem>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        public ChartItem Map(IDataRecord record)
        {
            // The first column is turned into a label with ToString, whatever its type. A null
            // label comes back as DBNull, whose ToString gives an empty string.
            return new ChartItem(
                record.GetValue(0).ToString(),
                record.ToDecimal(1));
        }
    }
}
