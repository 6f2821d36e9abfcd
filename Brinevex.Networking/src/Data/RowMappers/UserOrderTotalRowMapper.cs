using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents user total mapper.
    /// </summary>
    public class UserOrderTotalRowMapper : IRowMapper<OrderTotal>
    {
        /// <summary>
        /// Maps user total data to an OrderTotal object.
        /// </summary>
        /// <param name="record">Record</param>
        public OrderTotal Map(IDataRecord record)
        {
            // One row per user. Only the user's id and names are filled, and the amount in column
            // 3 is converted with ToDecimal.
            return new OrderTotal(new User
            {
                Id = record.GetValue(0),
                FirstName = record.GetNullableString(1),
                LastName = record.GetNullableString(2)
            } , record.ToDecimal(3));
        }
    }
}
