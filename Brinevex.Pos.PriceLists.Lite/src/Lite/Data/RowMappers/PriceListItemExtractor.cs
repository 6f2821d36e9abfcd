/*
 * Collapses a result set in which several rows can share one product id into one PriceListItem per
 * id. The first row seen for an id builds the item and its product; each row, including that first
 * one, can then add a barcode and a tax, skipping ones already present, so rows that repeat a
 * product only contribute new barcodes and taxes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;

namespace Brinevex.Pos.PriceLists.Lite.Data.RowMappers
{
    class PriceListItemExtractor : IDataExtractor<PriceListItem>
    {
        public IEnumerable<PriceListItem> Extract(IDataReader reader)
        {
            // Keyed by the product id in column 1, since column 0, the item id, can be null.
            Dictionary<object, PriceListItem> items = new Dictionary<object, PriceListItem>();

            while (reader.Read())
            {
                object id = reader.GetValue(1);

                if (!items.ContainsKey(id))
                {
                    items.Add(id, new PriceListItem
                    {
                        Id = reader.IsDBNull(0) ? null : reader.GetValue(0),
                        Product = new Product
                        {
                            Id = id,
                            Code = reader.GetNullableString(2),
                            Name = reader.GetString(3),
                            Cost = reader.GetDecimalOrZero(4),
                            IsTaxInclusivePrice = reader.GetBoolean(5),
                            Markup = reader.GetDecimalOrZero(6),
                            Price = reader.GetDecimalOrZero(7),
                            Group = !reader.IsDBNull(12) ? new ProductGroup { Id = reader.GetValue(12) } : (ProductGroup)null

                        },
                        Markup = reader.GetDecimalOrZero(6),
                        Price = reader.GetDecimalOrZero(7),
                    });
                }

                if (!reader.IsDBNull(13))
                {
                    string barcode = reader.GetString(13);

                    // Compared upper-cased, so rows carrying "ab12" and "AB12" leave a single
                    // barcode.
                    if (!items[id].Product.Barcodes.Any(x => x.Value.ToUpper() == barcode.ToUpper()))
                    {
                        items[id].Product.Barcodes.Add(new Barcode(barcode));
                    }
                }

                if (!reader.IsDBNull(8))
                {
                    object taxId = reader.GetValue(8);

                    // Taxes are matched by id through Equals, so rows repeating one tax id add it
                    // only once.
                    if (!items[id].Product.Taxes.Any(x => x.Id.Equals(taxId)))
                    {
                        ((List<Tax>)items[id].Product.Taxes).Add(new Tax
                        {
                            Id = taxId,
                            Rate = reader.GetDecimal(9),
                            IsFixed = reader.GetBoolean(10),
                            IsTaxOnTotal = reader.GetBoolean(11)
                        });
                    }
                }                
            }

            // One entry per distinct product id; an empty reader yields an empty collection.
            return items.Values;
        }
    }
}
