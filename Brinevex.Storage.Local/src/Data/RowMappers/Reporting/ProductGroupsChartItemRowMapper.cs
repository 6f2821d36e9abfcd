/*
 * Makes a chart point from a product group name and a rounded value.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models.Reporting;
using System;
using System.Data.SQLite;
using Brinevex.Common.Text;

namespace Brinevex.Storage.Local.Data.RowMappers.Reporting
{
    public class ProductGroupsChartItemRowMapper : IRowMapper<ChartItem>
    {
        public ChartItem Map(SQLiteDataReader record)
        {
            // When column 0 reads as null, the label falls back to the translation for the key
            // Management.Products.
            return new ChartItem(
                record.GetNullableString(0) ?? TranslationService.GetTranslation("Management.Products"),
                Convert.ToDecimal(record.GetValue(1)).Round());
        }
    }
}
