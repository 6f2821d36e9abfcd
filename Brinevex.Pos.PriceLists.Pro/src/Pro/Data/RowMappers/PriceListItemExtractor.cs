/*
 * Collapses a reader's rows into one PriceListItem per product id in column 1, for rows where a
 * product repeats once for each combination of its barcodes and taxes. The first row for a product
 * builds the item, its product and its optional group. Every row then contributes the barcode from
 * column 13 and the tax from columns 8–11, each added once. ToDecimal is shared with
 * PriceListItemExtendedExtractor.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Brinevex.Pos.PriceLists.Pro.Data.RowMappers
{
    internal class PriceListItemExtractor : IDataExtractor<PriceListItem>
    {
        public IEnumerable<PriceListItem> Extract(IDataReader reader)
        {
            var dict = new Dictionary<object, PriceListItem>();
            
            while (reader.Read())
            {
                var productId = reader.GetValue(1);
               
                // Later rows for the same product skip this block, so product, markup and price
                // values come from the first row only.
                if (!dict.ContainsKey(productId))
                {
                    var item = new PriceListItem
                    {
                        Id = reader.IsDBNull(0) ? null : reader.GetValue(0),
                        Product = new Product
                        {
                            Id = productId,
                            Code = reader.GetNullableString(2),
                            Name = reader.GetString(3),
                            Cost = ToDecimal(reader[4]),
                            IsTaxInclusivePrice = reader.GetBoolean(5),
                            Markup = ToDecimal(reader[6]),
                            Price = ToDecimal(reader[7]),
                           Group = reader.IsDBNull(12) ? null : new ProductGroup{Id = reader.GetValue(12)},
                        },
                        Markup = ToDecimal(reader[6]),
                        Price = ToDecimal(reader[7]),
                    };

                    dict.Add(productId, item);
                }

                if (!reader.IsDBNull(13))
                {
                    var barcode = reader.GetString(13);

                    // Duplicates are dropped case-insensitively through ToUpper. For example, a
                    // product with 2 barcodes and 2 taxes arrives as 4 rows, so each barcode
                    // appears twice but is stored once.
                    if (dict[productId].Product.Barcodes.Any(x => x.Value.ToUpper() == barcode.ToUpper()) == false)
                    {
                        dict[productId].Product.Barcodes.Add(new Barcode(barcode));
                    }
                }
                if (!reader.IsDBNull(8))
                {
                    var taxId = reader.GetValue(8);

                    // Taxes are matched by Equals on the raw database value, so the same tax must
                    // come back with an equal Id type on every row. The cast requires Taxes to
                    // hold a List<Tax>.
                    if (dict[productId].Product.Taxes.Any(x => x.Id.Equals(taxId)) == false)
                    {
                        ((List<Tax>)dict[productId].Product.Taxes).Add(new Tax
                        {
                            Id = taxId,
                            Rate = reader.GetDecimal(9),
                            IsFixed = reader.GetBoolean(10),
                            IsTaxOnTotal = reader.GetBoolean(11)
                        });
                    }
                }
            }

            return dict.Values;
        }

        /// <summary>
        /// A DBNull column becomes 0, and anything else goes through Convert.ToDecimal, so a double
        /// 2.5 yields 2.5m.
        /// </summary>
        internal static decimal ToDecimal(object val)
        {
            return val is DBNull ? 0 : Convert.ToDecimal(val);
        }
    }
}
