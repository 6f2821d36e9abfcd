/*
 * Maps one SQLite row to a ProductGroup, with an optional parent group that carries only its id.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class ProductGroupRowMapper : IRowMapper<ProductGroup>
    {
        public ProductGroup Map(SQLiteDataReader record)
        {
            // A DB null in column 2 means no parent group. Image bytes are kept only when column 4
            // holds a byte array; any other type yields null through as.
            return new ProductGroup()
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Group = record.IsDBNull(2) ? null : new ProductGroup()
                {
                    Id = record.GetValue(2),
                },
                Color = record.GetNullableString(3),
                Image = record.IsDBNull(4) ? null : record[4] as byte[],
                Rank = record.GetInt32(5)
            };
        }
    }
}
