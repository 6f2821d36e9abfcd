/*
 * Makes a chart point whose label is a month name taken from the month number in column 0.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers.Reporting
{
    public class MonthlyChartItemRowMapper : IRowMapper<ChartItem>
    {
        /// <summary>
        /// The anchor is January. Adding n minus 1 months lands in month n, so a column 0 value of
        /// "3" gives March, named in the current culture.
        /// </summary>
        private static readonly DateTime date = new DateTime(1970, 1, 1);

        public ChartItem Map(SQLiteDataReader record)
        {
            return new ChartItem(
                date.AddMonths(Convert.ToInt32(record.GetString(0)) - 1).ToString("MMMM"),
                record.GetDecimalOrZero(1).Round());
        }
    }
}
