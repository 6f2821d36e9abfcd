using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents Z report row mapper.
    /// </summary>
    public class ZReportRowMapper : IRowMapper<ZReport>
    {
        /// <summary>
        /// Maps IDataRecord to a Z report model.
        /// </summary>
        /// <param name="record">IDataRecord</param>
        public ZReport Map(IDataRecord record)
        {
            return new ZReport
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
