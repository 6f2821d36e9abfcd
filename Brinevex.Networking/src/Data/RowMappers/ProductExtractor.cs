/*
 * Rebuilds products from a flat joined result set in which one product spans several rows, one for
 * each combination of its taxes, barcodes and comments. Rows are grouped by the id in column 0 in
 * a dictionary. The first row of a product fills its scalar fields, and every row, first or not,
 * may add one tax, one barcode and one comment to it. An optional callback sees each product as
 * soon as it is created, which lets a caller link it elsewhere during the same pass.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents product data extractor.
    /// </summary>
    public class ProductExtractor : IDataExtractor<Product>
    {
        #region IDataExtractor methods

        /// <summary>
        /// Extracts products data from IDataReader to a collection of products.
        /// </summary>
        /// <param name="reader">Reader</param>
        public IEnumerable<Product> Extract(IDataReader reader)
        {
            // The instance method runs the shared static overload with no callback, and the
            // null-conditional invoke below makes that a no-op.
            return Extract(reader, null);
        }

        /// <summary>
        /// Extracts product data from IDataReader to a collection of products.
        /// Action parameter provides access to Product data once extracted.
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <param name="productCallback">Product callback</param>
        public static IEnumerable<Product> Extract(IDataReader reader, Action<Product> productCallback)
        {
            // Keyed by the raw id object, so ids compare by Equals on the boxed value the provider
            // returns.
            var data = new Dictionary<object, Product>();

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                // Columns other than the tax, barcode and comment ones are read only from a
                // product's first row. Later rows repeat those columns and are ignored.
                if (!data.ContainsKey(id))
                {
                    var groupId = reader.IsDBNull(1) ? null : reader.GetValue(1);

                    var current = new Product
                    {
                        Id = id,
                        Group = groupId != null ? new ProductGroup { Id = groupId } : null,
                        Name = reader.GetString(2),
                        Code = reader.GetNullableString(3),
                        PLU = reader.GetInt32(4),

                        Price = reader.ToDecimal(5),
                        IsTaxInclusivePrice = reader.GetBoolean(6),
                        MeasurementUnit = new MeasurementUnit { Name = reader.GetNullableString(7) },
                        IsPriceChangeAllowed = reader.GetBoolean(8),
                        IsService = reader.GetBoolean(9),
                        IsUsingDefaultQuantity = reader.GetBoolean(10),
                        Package = Package.Default,
                        IsEnabled = reader.GetBoolean(17),
                        Description = reader.GetNullableString(18),
                        Cost = reader.ToDecimal(19).Trim(),
                        Markup = reader.GetDecimal(20).Trim(),
                        DateCreated = reader.GetDateTime(21),
                        DateUpdated = reader.GetDateTime(22),

                        Image = reader.IsDBNull(25) ? null : reader[25] as byte[],
                        Color = reader.GetNullableString(26),
                        AgeRestriction = reader.GetNullableInt32(28),
                        LastPurchasePrice = reader.ToDecimal(29),
                        Rank = reader.GetInt32(30)
                    };

                    data.Add(id, current);

                    // Runs before this row's tax, barcode and comment are added, so the callback
                    // gets a product whose collections are still being filled.
                    productCallback?.Invoke(current);
                }

                if(!reader.IsDBNull(11))
                {
                    var taxId = reader.GetValue(11);

                    // Taxes is cast to List<Tax> to add to it, so the Product must back it with a
                    // List<Tax> or the cast throws. A tax already present by id is skipped, which
                    // removes the repeats the join produces.
                    if (!data[id].Taxes.Any(x => x.Id.Equals(taxId)))
                    {
                        ((List<Tax>)data[id].Taxes).Add(new Tax
                        {
                            Id = taxId,
                            Rate = reader.GetDecimal(12),
                            Code = reader.GetNullableString(13),
                            Name = reader.GetString(14),
                            IsFixed = reader.GetBoolean(15),
                            IsTaxOnTotal = reader.GetBoolean(16)
                        });
                    }
                }

                if(!reader.IsDBNull(23))
                {
                    var barcode = reader.GetString(24);

                    // Barcodes match case-insensitively, so if rows bring "ab12" then "AB12", only
                    // the first is kept. Nullness is tested on the barcode id in column 23, while
                    // the text is read from column 24.
                    if (!data[id].Barcodes.Any(x => x.Value.ToUpper() == barcode.ToUpper()))
                    {
                        data[id].Barcodes.Add(new Barcode(barcode) { Id = reader.GetValue(23) });
                    }
                }

                if(!reader.IsDBNull(27))
                {
                    var comment = reader.GetString(27);

                    // Blank or whitespace-only comments are dropped, and exact duplicates are
                    // skipped.
                    if(!string.IsNullOrWhiteSpace(comment) && !data[id].Comments.Any(x => x == comment))
                    {
                        data[id].Comments.Add(comment);
                    }
                }
            }

            return data.Values;
        }

        #endregion
    }
}
