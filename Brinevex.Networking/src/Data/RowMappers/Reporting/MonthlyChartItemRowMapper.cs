using Brinevex.Data;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers.Reporting
{
    /// <summary>
    /// Represents monthly chart item row mapper. Uses first day as a start of a month.
    /// </summary>
    public class MonthlyChartItemRowMapper : IRowMapper<ChartItem>
    {
        #region Fields

        /// <summary>
        /// A fixed reference date; only its month matters here. Adding months from January gives
        /// the month name, so it must stay on the 1st of January.
        /// </summary>
        private static readonly DateTime date = new DateTime(2017, 1, 1);

        #endregion
        
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        public ChartItem Map(IDataRecord record)
        {
            // Column 0 is a month number from 1 to 12; for example, 3 minus 1 gives two months
            // after January, which is "March". The name follows the current culture, and an empty
            // amount becomes zero.
            var month = date.AddMonths(record.GetInt32(0) -1);
            
            return new ChartItem(
                month.ToString("MMMM"),
                record.ToDecimalOrZero(1));
        }
    }
}
