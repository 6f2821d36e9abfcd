/*
 * Turns one reader row into a Barcode: column 1 goes to the constructor and column 0's raw value
 * becomes Id.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;
using System.Text;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class BarcodeRowMapper : IRowMapper<Barcode>
    {
        public Barcode Map(SQLiteDataReader record)
        {
            return new Barcode(record.GetString(1))
            {
                Id = record.GetValue(0)
            };
        }
    }
}
