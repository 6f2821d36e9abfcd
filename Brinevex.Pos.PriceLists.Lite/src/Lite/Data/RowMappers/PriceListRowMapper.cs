/*
 * Maps one SQLite row into a PriceList, reading the id from column 0, the name from column 1 and
 * the promotions flag from column 2.
 */
using System.Data.SQLite;
using Brinevex.Data.SQLite;
using Brinevex.Pos.PriceLists.Models;

namespace Brinevex.Pos.PriceLists.Lite.Data.RowMappers
{
    class PriceListRowMapper : IRowMapper<PriceList>
    {
        public PriceList Map(SQLiteDataReader record)
        {
            return new PriceList
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                ArePromotionsAllowed = record.GetBoolean(2)
            };
        }
    }
}
