/*
 * Builds a Promotion from the eight header columns, id at 0 through IsEnabled at 7; start and end
 * dates may be null while both times must be present, and Items is not touched.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Loyalty.Models;
using System.Text;

namespace Brinevex.Pos.Loyalty.Local.Data.RowMappers
{
    /// <summary>
    /// Promotion <see cref="IRowMapper{T}" /> implementation
    /// </summary>
    public class PromotionRowMapper : IRowMapper<Promotion>
    {
        /// <summary>
        /// Maps provided data record
        /// </summary>
        /// <param name="record">Record to map</param>
        /// <returns>Mapped entity</returns>
        public Promotion Map(System.Data.SQLite.SQLiteDataReader record)
        {
            return new Promotion()
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                StartDate = record.GetNullableDateTime(2),
                StartTime = record.GetDateTime(3),
                EndDate = record.GetNullableDateTime(4),
                EndTime = record.GetDateTime(5),
                DaysOfWeek = (PromotionDayOfWeek)record.GetInt32(6),
                IsEnabled = record.GetBoolean(7),
            };
        }
    }
}
