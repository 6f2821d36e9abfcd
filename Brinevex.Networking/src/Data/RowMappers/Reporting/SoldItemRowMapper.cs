using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Reporting;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers.Reporting
{
    /// <summary>
    /// Represents sold item row mapper.
    /// </summary>
    public class SoldItemRowMapper : IRowMapper<SoldItem>
    {
        /// <summary>
        /// Maps IDataRecord to a Sold item model.
        /// </summary>
        /// <param name="record">IDataRecord</param>
        public SoldItem Map(IDataRecord record)
        {
            // The group holds only a Name here, with no Id, so it serves for display only. A null
            // product name throws because it is read with GetString.
            return new SoldItem()
            {
                Name = record.GetString(0),
                Group = !record.IsDBNull(1) ? new ProductGroup
                {
                    Name = record.GetString(1)
                } : null,
                Quantity = record.ToDecimal(2),
            };
        }
    }
}
