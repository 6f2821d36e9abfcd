/*
 * Turns a reader's joined rows into one PriceListItemExtended per price list, using column 12 as
 * the key, so a price list that spans several rows yields a single item. The first row seen for a
 * key fills the item and its product. Every row with a non-null column 8 then appends one tax to
 * that product. Columns 0–7 follow the layout PriceListItemExtractor reads, and its ToDecimal
 * turns the money columns into decimals.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.PriceLists.Models;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Brinevex.Pos.PriceLists.Pro.Data.RowMappers
{
    internal class PriceListItemExtendedExtractor : IDataExtractor<PriceListItemExtended>
    {
        public IEnumerable<PriceListItemExtended> Extract(IDataReader reader)
        {
            var dict = new Dictionary<object, PriceListItemExtended>();

            while (reader.Read())
            {
                var priceListId = reader.GetValueOrDefault<object>(12);

                // A null price list id is keyed as 0, so all rows without an id merge into one
                // item.
                if (!dict.ContainsKey(priceListId ?? 0))
                {
                    var item = new PriceListItemExtended
                    {
                        Id = reader.IsDBNull(0) ? null : reader.GetValue(0),
                        Product = new Product
                        {
                            Id = reader.GetValue(1),
                            Code = reader.GetNullableString(2),
                            Name = reader.GetString(3),
                            Cost = PriceListItemExtractor.ToDecimal(reader[4]),
                            IsTaxInclusivePrice = reader.GetBoolean(5),
                            Markup = PriceListItemExtractor.ToDecimal(reader[6]),
                            Price = PriceListItemExtractor.ToDecimal(reader[7]),
                        },
                        Markup = PriceListItemExtractor.ToDecimal(reader[6]),
                        Price = PriceListItemExtractor.ToDecimal(reader[7]),
                        PriceListId = priceListId,
                        PriceListName = reader.GetNullableString(13),
                        ArePromotionsAllowed = reader.GetBoolean(14)
                    };

                    dict.Add(priceListId ?? 0, item);
                }

                // Unlike PriceListItemExtractor, there is no check for an existing tax Id, so each
                // row with a tax adds one entry. Two rows for list A carrying taxes 1 and 2 give
                // one item with two taxes. The cast throws InvalidCastException unless Taxes holds
                // a List<Tax>.
                if (!reader.IsDBNull(8))
                {
                    ((List<Tax>)dict[priceListId ?? 0].Product.Taxes).Add(new Tax
                    {
                        Id = reader.GetValue(8),
                        Rate = reader.GetDecimal(9),
                        IsFixed = reader.GetBoolean(10),
                        IsTaxOnTotal = reader.GetBoolean(11)
                    });
                }
            }

            return dict.Values;
        }
    }
}
