/*
 * Builds a PriceList from the record's id, name and promotions-allowed columns.
 */
using Brinevex.Data;
using Brinevex.Pos.PriceLists.Models;
using System.Data;

namespace Brinevex.Pos.PriceLists.Pro.Data.RowMappers
{
    internal class PriceListRowMapper : IRowMapper<PriceList>
    {
        /// <summary>
        /// A null name or flag throws in GetString or GetBoolean rather than mapping.
        /// </summary>
        public PriceList Map(IDataRecord record)
        {
            return new PriceList
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                ArePromotionsAllowed = record.GetBoolean(2),
            };
        }
    }
}
