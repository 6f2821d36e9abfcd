/*
 * Turns a flat joined result set into Document objects, where the same document comes back on
 * several rows, one for each item and tax combination the query joins. Each row is read by fixed
 * column ordinal. The first row for a document id builds the header with its customer, document
 * type, user and warehouse. Every row then attaches its item, item tax and product tax when
 * present. Dictionaries and string key sets drop repeats, so an item or tax seen again on a later
 * row is not added twice.
 */
using Brinevex.Data.SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class DocumentExtractor : IDataExtractor<Document>
    {
        public IEnumerable<Document> Extract(IDataReader reader)
        {
            // Keyed by the raw id value from column 0; the first row for an id builds the
            // document, and later rows only contribute items and taxes.
            var documents = new Dictionary<object, Document>();

            // Caches document types by id so documents of the same type share one DocumentType
            // instance and its columns are read only once.
            var documentTypes = new Dictionary<object, DocumentType>();
            // Items are keyed by item id alone, across all documents in the result, so a row
            // repeating an item (for another tax) reuses the existing instance.
            var items = new Dictionary<object, DocumentItem>();

            // Hold composite string keys for taxes already attached, because a tax id alone can
            // repeat across different items.
            var productTaxAdded = new HashSet<string>();
            var documentProductTaxAdded = new HashSet<string>();

            while (reader.Read())
            {
                var documentId = reader.GetValue(0);

                if (!documents.TryGetValue(documentId, out Document document))
                {
                    // Customer is optional: a null in column 3 means no customer, otherwise it is
                    // built with an optional Country taken from columns 73 to 75.
                    var customer = reader.IsDBNull(3) ? null : new Customer
                    {
                        Id = reader.GetValue(3),
                        Name = reader.GetNullableString(4),
                        TaxNumber = reader.GetNullableString(33),
                        StreetName = reader.GetNullableString(34),
                        PostalCode = reader.GetNullableString(35),
                        City = reader.GetNullableString(36),
                        Code = reader.GetNullableString(57),
                        PhoneNumber = reader.GetNullableString(58),
                        Email = reader.GetNullableString(59),
                        AdditionalStreetName = reader.GetNullableString(68),
                        BuildingNumber = reader.GetNullableString(69),
                        PlotIdentification = reader.GetNullableString(70),
                        CitySubdivisionName = reader.GetNullableString(71),
                        CountrySubentity = reader.GetNullableString(72),
                        Country = reader.IsDBNull(73) ? null : new Country
                        {
                            Id = reader.GetValue(73),
                            Code = reader.GetNullableString(74),
                            Name = reader.GetNullableString(75)                           
                        }
                    };

                    DocumentType documentType;

                    var documentTypeId = reader.GetValue(37);

                    if (documentTypes.ContainsKey(documentTypeId))
                    {
                        documentType = documentTypes[documentTypeId];
                    }
                    else
                    {
                        // The category is read from columns 47, 48 and 65 of the same row as the
                        // type fields, so each cached type carries its own category instance.
                        documentType = new DocumentType
                        {
                            Id = documentTypeId,
                            Code = reader.GetString(38),
                            Name = reader.GetString(39),
                            StockDirection = (StockDirection)reader.GetInt32(40),
                            EditorType = (EditorType)reader.GetInt32(41),
                            PrintTemplate = reader.GetNullableString(42),
                            
                            DocumentCategory = new DocumentCategory(reader.GetValue(47), reader.GetString(48)) { LanguageKey = reader.GetString(65) },

                            PriceType = (PriceType)reader.GetInt32(63),
                            LanguageKey = reader.GetString(66)
                        };

                        documentTypes.Add(documentTypeId, documentType);
                    }

                    // Header fields come from ordinals scattered across the row (1 to 11, 32, 43
                    // to 56), so a change to the query's column order needs matching changes here.
                    document = new Document
                    {
                        Id = documentId,
                        Number = reader.GetString(1),
                        User = new User
                        {
                            Id = reader.GetValue(2),
                            FirstName = reader.GetNullableString(45),
                            LastName = reader.GetNullableString(46)
                        },
                        Customer = customer,
                        OrderNumber = reader.GetNullableString(5),
                        Date = reader.GetDateTime(6),
                        StockDate = reader.GetDateTime(7),
                        Total = reader.GetDecimal(8),
                        ReferenceDocumentNumber = reader.GetNullableString(9),
                        DateCreated = reader.GetDateTime(10),
                        DateUpdated = reader.GetDateTime(11),
                        PaymentTypesNames = reader.GetNullableString(32),
                        DocumentType = documentType,
                        Warehouse = new Warehouse { Id = reader.GetValue(43), Name = reader.GetString(44) },
                        InternalNote = reader.GetNullableString(49),
                        Note = reader.GetNullableString(50),
                        DueDate = reader.GetDateTime(51),
                        Discount = new Discount(reader.GetDecimal(53), (DiscountType)reader.GetInt32(54), (DiscountApplyRule)reader.GetInt32(55)),
                        PaidStatus = (PaidStatus)reader.GetInt32(56)

                    };

                    documents.Add(documentId, document);
                }

                // A null in column 12 means the row carries no item, so the document keeps only
                // its header from this row.
                if (!reader.IsDBNull(12))
                {
                    var itemId = reader.GetValue(12);

                    // The item is added to its document only the first time its id is seen; later
                    // rows for the same item skip to the tax steps with the cached instance.
                    if (!items.TryGetValue(itemId, out DocumentItem item))
                    {
                        // The item discount combines its value from column 15 with the type and
                        // apply rule from columns 52 and 64; both the item and its product start
                        // with Package.Default.
                        item = new DocumentItem
                        {
                            Id = itemId,
                            Quantity = reader.GetDecimal(13),
                            ExpectedQuantity = reader.GetDecimal(14),
                            Discount = new Discount(reader.GetDecimal(15), (DiscountType)reader.GetInt32(52), (DiscountApplyRule)reader.GetInt32(64)),
                            Price = reader.GetDecimal(17),
                            Package = Package.Default,
                            Product = new Product
                            {
                                Id = reader.GetValue(24),
                                Name = reader.GetString(25),
                                Code = reader.GetNullableString(26),
                                IsService = reader.GetBoolean(27),
                                IsPriceChangeAllowed = reader.GetBoolean(28),
                                IsUsingDefaultQuantity = reader.GetBoolean(29),
                                MeasurementUnit = new MeasurementUnit { Name = reader.GetNullableString(30) },
                                PLU = reader.GetInt32(31),
                                Package = Package.Default,
                                Cost = reader.GetDecimalOrZero(60),
                                Price = reader.GetDecimalOrZero(61),
                                IsTaxInclusivePrice = reader.GetBoolean(62),
                                LastPurchasePrice = reader.GetDecimal(67),
                                Markup = reader.GetDecimalOrZero(76)
                            }
                        };

                        items.Add(itemId, item);

                        document.Items.Add(item);
                    }

                    if (!reader.IsDBNull(18))
                    {
                        var taxId = reader.GetValue(18);
                        // Key pairs item and tax, e.g. item 7 with tax 3 gives "7-3", so tax 3
                        // repeating on another row for item 7 is skipped while tax 3 on item 8 is
                        // still added.
                        var taxCombinationId = $"{item.Id}-{taxId}";

                        if (!productTaxAdded.Contains(taxCombinationId))
                        {
                            productTaxAdded.Add(taxCombinationId);

                            var tax = new Tax
                            {
                                Id = taxId,
                                Code = reader.GetNullableString(19),
                                Name = reader.GetNullableString(20),
                                Rate = reader.GetDecimal(21),
                                IsFixed = reader.GetBoolean(22),
                                IsTaxOnTotal = reader.GetBoolean(23)
                            };

                            item.Taxes.Add(tax);
                        }
                    }

                    // A second tax group in columns 77 to 82 goes onto the item's product rather
                    // than onto the item itself.
                    if (!reader.IsDBNull(77))
                    {
                        var documentTaxId = reader.GetValue(77);
                        // Key adds the product id, e.g. item 7, product 12, tax 3 gives "7-12-3".
                        var documentTaxCombinationId = $"{item.Id}-{item.Product.Id}-{documentTaxId}";

                        if (!documentProductTaxAdded.Contains(documentTaxCombinationId))
                        {
                            documentProductTaxAdded.Add(documentTaxCombinationId);

                            var tax = new Tax
                            {
                                Id = documentTaxId,
                                Code = reader.GetNullableString(78),
                                Name = reader.GetNullableString(79),
                                Rate = reader.GetDecimal(80),
                                IsFixed = reader.GetBoolean(81),
                                IsTaxOnTotal = reader.GetBoolean(82)
                            };

                            item.Product.Taxes.Add(tax);
                        }
                    }
                }
            }

            // Holds one Document per distinct id in column 0.
            return documents.Values;
        }
    }
}
