/*
 * Rebuilds products from a joined query in which one product can appear on several rows. Rows are
 * grouped by the id in column 0. The first row for an id creates the Product, and any row can add
 * a tax, barcode or comment to it when that part is present and not already attached. Subclasses
 * hook in through three virtual methods: OnExtractStarted before reading, OnProductMapped once per
 * new product, and OnTaxMapped after each new tax. The static Extract can also be called directly
 * with plain callbacks.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class ProductExtractor : IDataExtractor<Product>
    {
        /// <summary>
        /// Calls OnExtractStarted first, then hands the overridable hooks to the static overload.
        /// That overload reads the whole reader eagerly, so every hook has run before this returns.
        /// </summary>
        public IEnumerable<Product> Extract(IDataReader reader)
        {
            OnExtractStarted();

            return Extract(reader, OnProductMapped, OnTaxMapped);
        }

        /// <summary>
        /// Runs before the first row is read.
        /// </summary>
        protected virtual void OnExtractStarted()
        {
        }

        /// <summary>
        /// Runs once per product, when it is created from its first row.
        /// </summary>
        protected virtual void OnProductMapped(Product product)
        {
        }

        /// <summary>
        /// Runs each time a tax is added to the product.
        /// </summary>
        protected virtual void OnTaxMapped(Product product)
        {
        }

        /// <summary>
        /// Consumes the reader completely before returning, with no deferred iteration. Both
        /// callbacks are invoked with ?., so either may be null. Rows for one product need not be
        /// adjacent, because each row finds its product through the dictionary.
        /// </summary>
        public static IEnumerable<Product> Extract(IDataReader reader, Action<Product> productCallback, Action<Product> taxCallback = null)
        {
            var dictionary = new Dictionary<object, Product>();

            while (reader.Read())
            {
                // The raw boxed value is the dictionary key, so ids match through the boxed type's
                // Equals; a boxed Int64 1 and a boxed Int32 1 would be different keys.
                var id = reader.GetValue(0);

                if (!dictionary.ContainsKey(id))
                {
                    // A DB null group column leaves Group null; otherwise only the group id is
                    // filled, and the group's name is not loaded here.
                    var groupId = reader.IsDBNull(1) ? null : reader.GetValue(1);

                    // Columns 11 to 16, 23, 24 and 27 hold child data and are handled below.
                    // Package is always set to Package.Default rather than read. Image is kept
                    // only when column 25 holds a byte array, because as yields null for any other
                    // type.
                    var product = new Product()
                    {
                        Id = id,
                        Group = groupId == null ? null : new ProductGroup()
                        {
                            Id = groupId
                        },
                        Name = reader.GetString(2),
                        Code = reader.GetNullableString(3),
                        PLU = reader.GetInt32(4),
                        Price = reader.GetDecimal(5),
                        IsTaxInclusivePrice = reader.GetBoolean(6),
                        MeasurementUnit = new MeasurementUnit()
                        {
                            Name = reader.GetNullableString(7),
                        },
                        IsPriceChangeAllowed = reader.GetBoolean(8),
                        IsService = reader.GetBoolean(9),
                        IsUsingDefaultQuantity = reader.GetBoolean(10),
                        Package = Package.Default,
                        IsEnabled = reader.GetBoolean(17),
                        Description = reader.GetNullableString(18),
                        Cost = reader.GetDecimal(19),
                        Markup = reader.GetDecimal(20),
                        DateCreated = reader.GetDateTime(21),
                        DateUpdated = reader.GetDateTime(22),
                        Image = reader.IsDBNull(25) ? null : reader[25] as byte[],
                        Color = reader.GetNullableString(26),
                        AgeRestriction = reader.GetNullableInt32(28),
                        LastPurchasePrice = reader.GetDecimal(29),
                        Rank = reader.GetInt32(30)
                    };

                    dictionary.Add(id, product);

                    // Runs right after the product is stored, before this row's tax, barcode or
                    // comment is attached.
                    productCallback?.Invoke(product);
                }

                // Taxes
                if (!reader.IsDBNull(11))
                {
                    var taxId = reader.GetValue(11);

                    // Taxes are deduplicated by id using Equals, so a tax repeated on several rows
                    // is added only once. The cast requires Taxes to actually be a List<Tax>; any
                    // other collection type throws InvalidCastException.
                    if (!dictionary[id].Taxes.Any(x => x.Id.Equals(taxId)))
                    {
                        ((List<Tax>)dictionary[id].Taxes).Add(new Tax()
                        {
                            Id = taxId,
                            Rate = reader.GetDecimal(12),
                            Code = reader.GetNullableString(13),
                            Name = reader.GetString(14),
                            IsFixed = reader.GetBoolean(15),
                            IsTaxOnTotal = reader.GetBoolean(16)
                        });

                        // Fires only for a newly added tax, after it is added, and passes the
                        // product rather than the tax.
                        taxCallback?.Invoke(dictionary[id]);
                    }
                }

                // Barcodes
                if (!reader.IsDBNull(23))
                {
                    // Column 23 (the barcode id) decides whether a barcode is present, but the
                    // barcode text itself comes from column 24.
                    string barcode = reader.GetString(24);

                    // Barcodes are compared through ToUpper, so two rows whose texts differ only
                    // in letter case keep only the first one seen.
                    if (!dictionary[id].Barcodes.Any(x => x.Value.ToUpper() == barcode.ToUpper()))
                    {
                        dictionary[id].Barcodes.Add(new Barcode(barcode)
                        {
                            Id = reader.GetValue(23)
                        });
                    }
                }

                // Comments
                if (!reader.IsDBNull(27))
                {
                    string comment = reader.GetString(27);

                    // Blank or whitespace-only comments are dropped, and duplicates are matched
                    // exactly, case included.
                    if (!string.IsNullOrWhiteSpace(comment)
                        && !dictionary[id].Comments.Any(x => x == comment))
                    {
                        dictionary[id].Comments.Add(comment);
                    }
                }
            }

            // An empty reader gives an empty sequence. Order follows the Dictionary, which does
            // not promise row order.
            return dictionary.Values;
        }
    }
}
