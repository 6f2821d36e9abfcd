/*
 * Maps one record to a VoidReason by column position: id, name, rank and creation date in columns
 * 0 to 3. The query's select list must keep that order.
 */
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    internal class VoidReasonRowMapper : Brinevex.Data.IRowMapper<VoidReason>
    {
        public VoidReason Map(IDataRecord record)
        {
            return new VoidReason
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Rank = record.GetInt32(2),
                DateCreated = record.GetDateTime(3)
            };
        }
    }
}
