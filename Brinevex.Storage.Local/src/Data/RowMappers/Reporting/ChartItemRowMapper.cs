/*
 * Makes a chart point from the label in column 0 and the rounded value in column 1.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers.Reporting
{
    public class ChartItemRowMapper : IRowMapper<ChartItem>
    {
        public ChartItem Map(SQLiteDataReader record)
        {
            // Convert.ToDecimal accepts integer, real or numeric text results in column 1; a DB
            // null there makes Convert throw.
            return new ChartItem(
                record.GetString(0),
                Convert.ToDecimal(record.GetValue(1)).Round());
        }
    }
}
