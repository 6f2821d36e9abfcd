/*
 * Maps one product group row by position to a ProductGroup whose parent is given only as a stub
 * holding the parent id.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents product group row mapper.
    /// </summary>
    public class ProductGroupRowMapper : IRowMapper<ProductGroup>
    {
        #region Methods

        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">IDataRecord</param>
        public ProductGroup Map(IDataRecord record)
        {
            // A null parent column (2) leaves Group null rather than a stub. The image column is
            // read with as byte[], so a value that is not a byte array also yields null.
            return new ProductGroup
            {
                Id = record.GetValue(0),
                Name = record.GetString(1),
                Group = !record.IsDBNull(2) ? new ProductGroup
                {
                    Id = record.GetValue(2),
                } : null,
                Color = record.GetNullableString(3),
                Image = record.IsDBNull(4) ? null : record[4] as byte[],

                Rank = record.GetInt32(5)
            };
        }

        #endregion
    }
}
