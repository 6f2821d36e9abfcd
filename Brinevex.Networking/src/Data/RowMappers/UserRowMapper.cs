/*
 * Builds a User from one row by column position, using columns 0 to 5.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents user row mapper.
    /// </summary>
    public class UserRowMapper : IRowMapper<User>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">IDataRecord</param>
        public User Map(IDataRecord record)
        {
            // Names and Email may be null through the nullable helper. AccessLevel stays the raw
            // integer from column 3, and IsEnabled must hold a value.
            return new User
            {
                Id = record.GetValue(0),
                FirstName = record.GetNullableString(1),
                LastName = record.GetNullableString(2),
                AccessLevel = record.GetInt32(3),                
                IsEnabled = record.GetBoolean(4),
                Email = record.GetNullableString(5)
            };
        }
    }
}
