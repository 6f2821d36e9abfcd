/*
 * Folds the rows of a reader into price list items, one per value of column 12, the price list id.
 * The first row seen for an id builds the item and its product. Every row, the first one included,
 * adds a tax to that product when column 8 is not null. So rows (list 5, tax A) and (list 5, tax
 * B) yield one item with two taxes.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Brinevex.Pos.PriceLists.Lite.Data.RowMappers
{
    class PriceListItemExtendedExtractor : IDataExtractor<PriceListItemExtended>
    {
        public IEnumerable<PriceListItemExtended> Extract(IDataReader reader)
        {
            var data = new Dictionary<object, PriceListItemExtended>();

            // Read all price list items.
            while (reader.Read())
            {
                // A null id is stored under the key 0 in each lookup below, so all rows with a
                // null id fall into one item.
                var priceListId = reader.GetValueOrDefault<object>(12);

                if (!data.ContainsKey(priceListId ?? 0))
                {
                    var item = new PriceListItemExtended()
                    {
                        Id = reader.IsDBNull(0) ? null : reader.GetValue(0),
                        Product = new Product()
                        {
                            Id = reader.GetValue(1),
                            Code = reader.GetNullableString(2), 
                            Name = reader.GetString(3),
                            Cost = reader.GetDecimalOrZero(4), 
                            IsTaxInclusivePrice = reader.GetBoolean(5), 
                            Markup = reader.GetDecimalOrZero(6),
                            Price = reader.GetDecimalOrZero(7)
                        }, 
                        Markup = reader.GetDecimalOrZero(6), 
                        Price = reader.GetDecimalOrZero(7),
                        PriceListId = priceListId, 
                        PriceListName = reader.GetNullableString(13), 
                        ArePromotionsAllowed = reader.GetBoolean(14)
                    };

                    data.Add(priceListId ?? 0, item);
                }

                // Get all taxes.
                if (reader.IsDBNull(8) == false)
                {
                    // Columns 9 to 11 are read with getters that take no null, so they are
                    // expected whenever column 8 holds a tax id.
                    data[priceListId ?? 0].Product.Taxes.Add(new Tax() { 
                        Id = reader.GetValue(8),
                        Rate = reader.GetDecimal(9), 
                        IsFixed = reader.GetBoolean(10), 
                        IsTaxOnTotal = reader.GetBoolean(11) 
                    });
                }
            }

            return data.Values;
        }
    }
}
