/*
 * Maps one row to a StartingCashRecord, including the user's id and names.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class StartingCashRecordRowMapper : IRowMapper<StartingCashRecord>
    {
        public StartingCashRecord Map(SQLiteDataReader record)
        {
            // Column 6 is cast to StartingCashType without checking that the number names a
            // member. Column 7 is read through GetNullableInt32, and column 8 supplies
            // DateCreated.
            return new StartingCashRecord()
            {
                Id = record.GetValue(0),
                User = new User()
                {
                    Id = record.GetValue(1),
                    FirstName = record.GetNullableString(2),
                    LastName = record.GetNullableString(3),
                },
                Amount = record.GetDecimal(4),
                Description = record.GetNullableString(5),
                StartingCashType = (Brinevex.Pos.Core.StartingCashType)record.GetInt32(6),
                ZReportNumber = record.GetNullableInt32(7),
                DateCreated = record.GetDateTime(8)
            };
        }
    }
}
