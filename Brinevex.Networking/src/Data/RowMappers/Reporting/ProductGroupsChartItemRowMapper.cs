using Brinevex.Data;
using Brinevex.Pos.Core.Models.Reporting;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers.Reporting
{
    /// <summary>
    /// Represents chart item row mapper for Product groups.
    /// </summary>
    public class ProductGroupsChartItemRowMapper : IRowMapper<ChartItem>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        public ChartItem Map(IDataRecord record)
        {
            // A group name that is null falls back to the translated products label. This keeps
            // ungrouped sales under a readable label instead of a blank one.
            return new ChartItem(
                record.GetNullableString(0) ?? Common.Text.TranslationService.GetTranslation("Management.Products"),
                record.ToDecimal(1));
        }
    }
}
