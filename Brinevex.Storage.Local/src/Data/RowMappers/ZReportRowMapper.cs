/*
 * Maps one row to a ZReport with its number, from and to document ids, and creation date.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class ZReportRowMapper : IRowMapper<ZReport>
    {
        public ZReport Map(SQLiteDataReader record)
        {
            // Both document ids are kept as the raw objects returned by GetValue, so their runtime
            // type is whatever SQLite returned.
            return new ZReport()
            {
                Id = record.GetValue(0),
                Number = record.GetInt32(1),
                FromDocumentId = record.GetValue(2),
                ToDocumentId = record.GetValue(3),
                DateCreated = record.GetDateTime(4)
            };
        }
    }
}
