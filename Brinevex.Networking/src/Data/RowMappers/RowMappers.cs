/*
 * Turns rows from ADO.NET readers into POS domain objects, using fixed column ordinals, so each
 * class matches the select order of one query. Row mappers take a single IDataRecord and return
 * one object. Extractors drive an IDataReader with Read until it is exhausted. They fold joined
 * rows that repeat a parent into one parent object through dictionaries keyed by an id column, and
 * the rows that follow add children and taxes. Nullable columns are guarded with IsDBNull checks
 * or nullable getters, and any other column must hold a value of the type its getter expects.
 * OrderExtractor also takes the discount apply rule from ApplicationData.Instance rather than from
 * the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core;
using Brinevex.Pos;
using System;
 namespace Brinevex.Networking.Data.RowMappers { 
  /// <summary>
  /// Column 0 is kept as an untyped object id, and column 1 is read as a nullable DateTime, so the
  /// row may carry no date.
  /// </summary>
  public class EntityDateRowMapper : IRowMapper<EntityDate> { 
    public EntityDate Map(System.Data.IDataRecord record) { 
      return new EntityDate(record.GetValue(0), record.GetValueOrDefault<DateTime?>(1)); 
    } 
  } 
  
  public class CompanyRowMapper : IRowMapper<Company> { 
    public Company Map(System.Data.IDataRecord record) { 
      // Country and BankAccount are always created, even when their columns are empty, unlike
      // CustomerRowMapper, which leaves Country null. The Logo IsDBNull check keeps DBNull out of
      // the cast, and the as operator leaves Logo null when column 16 holds something other than a
      // byte array.
      var company = new Company { 
        Id = record.GetValue(0), 
        Name = record.GetString(1), 
        StreetName = record.GetNullableString(2), 
        AdditionalStreetName = record.GetNullableString(3), 
        BuildingNumber = record.GetNullableString(4), 
        PlotIdentification = record.GetNullableString(5), 
        CitySubdivisionName = record.GetNullableString(6), 
        PostalCode = record.GetNullableString(7), 
        City = record.GetNullableString(8), 
        CountrySubentity = record.GetNullableString(9), 
        Country = new Country { 
          Id = record.GetValue(10), 
          Code = record.GetNullableString(11), 
          Name = record.GetString(12),}, 
        TaxNumber = record.GetNullableString(13), 
        Email = record.GetNullableString(14), 
        PhoneNumber = record.GetNullableString(15), 
        Logo = record.IsDBNull(16) ? null : record[16] as byte[], 
        BankAccount = new BankAccount { 
          Number = record.GetNullableString(17), 
          BankDetails = record.GetNullableString(18), 
        },}; 
      return company; 
    } 
  } 
  
  public class CustomerDiscountRowMapper : IRowMapper<CustomerDiscount> { 
    public CustomerDiscount Map(System.Data.IDataRecord record) { 
      // The integer in column 0 is cast without a range check. Only DiscountTarget.Product builds
      // a Product, and any other value, including an undefined one, builds a ProductGroup. Either
      // way, Id comes from column 1 and Name from column 3.
      var discountTarget = (DiscountTarget) record.GetInt32(0); 
      var itemId = record.GetValue(1); 
      PosItem productOrGroup; 
      if (discountTarget == DiscountTarget.Product) { 
        productOrGroup = new Product { 
          Id = itemId, 
          Name = record.GetString(3),}; 
      }
 else { 
        productOrGroup = new ProductGroup { 
          Id = itemId, 
          Name = record.GetString(3)}; 
      } 
      
      // The discount value comes from column 2, which sits between the item id and the item name
      // in the row.
      return new CustomerDiscount { 
        DiscountType = discountTarget, 
        Value = record.ToDecimal(2), 
        Item = productOrGroup 
      }; 
    } 
  } 
  
  public class CustomerRowMapper : IRowMapper<Customer> { 
    public Customer Map(System.Data.IDataRecord record) { 
      var customer = new Customer { 
        Id = record.GetValue(0), Code = record.GetNullableString(1), 
        Name = record.GetString(2), 
        TaxNumber = record.GetNullableString(3), 
        StreetName = record.GetNullableString(4), 
        AdditionalStreetName = record.GetNullableString(5), 
        BuildingNumber = record.GetNullableString(6), 
        PlotIdentification = record.GetNullableString(7), 
        CitySubdivisionName = record.GetNullableString(8), 
        PostalCode = record.GetNullableString(9), 
        City = record.GetNullableString(10), 
        CountrySubentity = record.GetNullableString(11),}; 
      // Column 12 is the country id. When it is null, columns 13 and 14 are not read at all and
      // Country stays null.
      if (!record.IsDBNull(12)) { 
        customer.Country = new Country { Id = record.GetValue(12), Code = record.GetNullableString(13), Name = record.GetString(14),}; 
      }
 else { 
        customer.Country = null; 
      } 
      
      customer.Email = record.GetNullableString(15); 
      customer.PhoneNumber = record.GetNullableString(16); 
      // Columns 17 to 21 are read with non-nullable getters and are not null-checked, so the query
      // must always supply values for them.
      customer.IsEnabled = record.GetBoolean(17); 
      customer.IsCustomer = record.GetBoolean(18); 
      customer.IsSupplier = record.GetBoolean(19); 
      customer.DueDatePeriod = record.GetInt32(20); 
      customer.IsTaxExempt = record.GetBoolean(21); 
      // The created and updated dates may be missing, so both are read as nullable DateTime.
      customer.DateCreated = record.GetValueOrDefault<DateTime?>(22); 		
      customer.DateUpdated = record.GetValueOrDefault<DateTime?>(23); 		
      return customer; 
    } 
  } 
  
  public class DocumentCategoryExtractor : IDataExtractor<DocumentCategory> { 
    public IEnumerable<DocumentCategory> Extract(System.Data.IDataReader reader) { 
      // Rows are grouped by the category id in column 7. The category name and language key come
      // from the first row of each category, and every row adds one document type to it.
      var dictionary = new Dictionary<object, DocumentCategory>(); 
      while (reader.Read()) { 
        // Ids are boxed objects, so the dictionary compares them through the boxed value's Equals.
        // Two rows with the value 5 from the same provider type land in the same category. For
        // example, column 7 values 5, 5, 9 give two categories, the first holding two document
        // types.
        var documentCategoryId = reader.GetValue(7); 
        DocumentCategory documentCategory = null; 
        if (dictionary.ContainsKey(documentCategoryId)) { 
          documentCategory = dictionary[documentCategoryId]; 
        }
 else { 
          // A category's name and language key come only from the row that first creates it;
          // columns 8 and 11 on later rows are ignored.
          documentCategory = new DocumentCategory(documentCategoryId, reader.GetString(8)) {LanguageKey = reader.GetString(11)}; 
          dictionary.Add(documentCategoryId, documentCategory); 
        } 
        
        // Each document type points back to the shared category instance rather than a copy, so
        // every type in a category sees the same object.
        documentCategory.DocumentTypes.Add(new DocumentType { 
          Id = reader.GetValue(0), 
          Name = reader.GetString(1), 
          Code = reader.GetString(2), 
          StockDirection = (StockDirection) reader.GetInt32(3), 
          EditorType = (EditorType) reader.GetInt32(4), 
          PrintTemplate = reader.GetNullableString(5), 
          PriceType = (PriceType) reader.GetInt32(6), 
          DocumentCategory = documentCategory, 
          Warehouse = new Warehouse { 
            Id = reader.GetValue(9), 
            Name = reader.GetString(10),}, 
          LanguageKey = reader.GetString(12)}); 
      } 
      return dictionary.Values; 
    } 
  } 
  
  public class DocumentExtractor : IDataExtractor<Document> { 
    public IEnumerable<Document> Extract(System.Data.IDataReader reader) { 
      // One document can span many rows: one per item, multiplied by that item's item taxes and
      // its product taxes. For example, an item with 2 item taxes and 3 product taxes yields 6
      // rows. These dictionaries and sets live for the whole read, so items, types and taxes are
      // built once.
      var dictionary = new Dictionary<object, Document>(); 
      Dictionary<object, DocumentType> documentTypesDictionary = new Dictionary<object, DocumentType>(); 
      Dictionary<object, DocumentItem> itemsDictionary = new Dictionary<object, DocumentItem>(); 
      // Both sets deduplicate taxes through keys formatted from the ids, so matching depends on
      // each id's ToString text.
      HashSet<string> taxableItemTaxesSet = new HashSet<string>(); 
      HashSet<string> productTaxesSet = new HashSet<string>(); 
      while (reader.Read()) { 
        var documentId = reader.GetValue(0); 
        Document doc = null; 
        if (!dictionary.ContainsKey(documentId)) { 
          Customer customer; 
          // A null customer id leaves Customer null; the other customer and country columns are read
          // only when this id is present.
          if (!reader.IsDBNull(3)) { 
            customer = new Customer { 
              Id = reader.GetValue(3), 
              Name = reader.GetNullableString(4), 
              TaxNumber = reader.GetNullableString(33), 
              StreetName = reader.GetNullableString(34), 
              PostalCode = reader.GetNullableString(35), 
              City = reader.GetNullableString(36), 
              Code = reader.GetNullableString(56), 
              PhoneNumber = reader.GetNullableString(57), 
              Email = reader.GetNullableString(58), 
              AdditionalStreetName = reader.GetNullableString(70), 
              BuildingNumber = reader.GetNullableString(71), 
              PlotIdentification = reader.GetNullableString(72), 
              CitySubdivisionName = reader.GetNullableString(73), 
              CountrySubentity = reader.GetNullableString(74), }; 
              // The customer's country is built only when column 75 holds an id. Unlike
              // CustomerRowMapper, the country name here is read as a nullable string.
              if (!reader.IsDBNull(75)) { 
                customer.Country = new Country { 
                  Id = reader.GetValue(75), 
                  Code = reader.GetNullableString(76), 
                  Name = reader.GetNullableString(77),};
                 } else { 
                   customer.Country = null; 
                 } 
          }
 else { 
            customer = null; 
          } 
          
          DocumentType documentType = null; 
          object documentTypeId = reader.GetValue(37); 
          // Document types are cached by the id in column 37, so documents of the same type share
          // one DocumentType instance. Each new type gets its own freshly built DocumentCategory,
          // so categories are not shared between types.
          if (documentTypesDictionary.ContainsKey(documentTypeId)) { 
            documentType = documentTypesDictionary[documentTypeId]; 
          }
 else { 
            documentType = new DocumentType { 
              Id = documentTypeId, 
              Code = reader.GetString(38), 
              Name = reader.GetString(39), 
              StockDirection = (StockDirection) reader.GetInt32(40), 
              EditorType = (EditorType) reader.GetInt32(41), 
              PrintTemplate = reader.GetNullableString(42), 
              DocumentCategory = new DocumentCategory(reader.GetValue(47), reader.GetString(48)) {LanguageKey = reader.GetString(67)}, 
              PriceType = (PriceType) reader.GetInt32(64), 
              LanguageKey = reader.GetString(68), 
            }; 
            documentTypesDictionary.Add(documentTypeId, documentType); 
          } 
          
          // Header fields come from the first row seen for this document id; later rows for the
          // same id only contribute items and taxes. The dates in columns 6, 7, 10, 11 and 51 use
          // GetDateTime with no null check.
          doc = new Document { 
            Id = documentId, Number = reader.GetString(1), 
            User = new User { Id = reader.GetValue(2), FirstName = reader.GetNullableString(45), LastName = reader.GetNullableString(46), 
            }, 
            Customer = customer, 
            OrderNumber = reader.GetNullableString(5), 
            Date = reader.GetDateTime(6), 
            StockDate = reader.GetDateTime(7), 
            Total = reader.ToDecimal(8), 
            ReferenceDocumentNumber = reader.GetNullableString(9), 
            DateCreated = reader.GetDateTime(10), 
            DateUpdated = reader.GetDateTime(11), 
            PaymentTypesNames = reader.GetNullableString(32), 
            DocumentType = documentType, 
            Warehouse = new Warehouse { Id = reader.GetValue(43), Name = reader.GetString(44), }, 
            InternalNote = reader.GetNullableString(49), 
            Note = reader.GetNullableString(50), 
            DueDate = reader.GetDateTime(51), 
            Discount = new Discount(reader.ToDecimal(53), (DiscountType)reader.GetInt32(54), (DiscountApplyRule)reader.GetInt32(65)), 
            PaidStatus = (PaidStatus)reader.GetInt32(55) }; 
          // The cash register id is read with GetInt32, while the other ids here are kept as
          // objects. A null column 62 leaves the document without a register.
          if (!reader.IsDBNull(62)) { 
            doc.CashRegister = new CashRegister { 
              Id = reader.GetInt32(62), 
              Name = reader.GetNullableString(63),}; 
          }
 else { 
            doc.CashRegister= null; 
          } 
          dictionary.Add(documentId, doc); 
        }
 else { 
          doc = dictionary[documentId]; 
        } 
        // A null item id in column 12 marks a document row with no item, so the document is still
        // listed, with an empty Items list.
        if (!reader.IsDBNull(12)) { 
          var itemId = reader.GetValue(12); 
          DocumentItem item = null; 
          // The item dictionary is keyed by item id alone and spans every document in the reader.
          // An item is added to its document's Items only on the row that first creates it.
          if (!itemsDictionary.TryGetValue(itemId, out item)) { 
            item = new DocumentItem { 
              Id = itemId, Quantity = reader.ToDecimal(13), 
              ExpectedQuantity = reader.ToDecimal(14), 
              Discount = new Discount(reader.ToDecimal(15), (DiscountType)reader.GetInt32(52), (DiscountApplyRule)reader.GetInt32(66)), 
              Price = reader.ToDecimal(17), 
              Package = Package.Default, 
              Product = new Product { 
                Id = reader.GetValue(24), Name = reader.GetString(25), Code = reader.GetNullableString(26), 
                IsService = reader.GetBoolean(27), 
                IsPriceChangeAllowed = reader.GetBoolean(28), 
                IsUsingDefaultQuantity = reader.GetBoolean(29), 
                MeasurementUnit = new MeasurementUnit { 
                  Name = reader.GetNullableString(30),}, 
                PLU = reader.GetInt32(31), 
                Package = Package.Default, 
                Cost = reader.ToDecimalOrZero(59), 
                Price = reader.ToDecimalOrZero(60),
                IsTaxInclusivePrice = reader.GetBoolean(61),
                LastPurchasePrice = reader.ToDecimal(69),
                Markup = reader.GetDecimalOrZero(78)
              }
            }; 

            itemsDictionary.Add(itemId, item); 
                      doc.Items.Add(item); 
                  } 
                  // The item tax key joins item id and tax id; for example, item 10 with tax 3
                  // gives "10-3". The product tax join repeats this pair on several rows, so later
                  // copies are skipped. The cast below requires item.Taxes to be a List<Tax> at
                  // runtime.
                  if (!reader.IsDBNull(18)) { 
                    object taxableItemTaxableid = reader.GetValue(18); 
                    string taxableItemTaxTaxableItemSetKey = string.Format("{0}-{1}", item.Id, taxableItemTaxableid); 
                    if (!taxableItemTaxesSet.Contains(taxableItemTaxTaxableItemSetKey)) { 
                      taxableItemTaxesSet.Add(taxableItemTaxTaxableItemSetKey); 
                      var tax = new Tax { Id = taxableItemTaxableid, Code = reader.GetNullableString(19), Name = reader.GetNullableString(20), 
                        Rate = reader.GetDecimal(21), 
                        IsFixed = reader.GetBoolean(22), IsTaxOnTotal = reader.GetBoolean(23)}; 
                      ((List<Tax>)item.Taxes).Add(tax); 
                    } 
                  } 
                  
                  // Product taxes come from columns 79 to 84. Their key also carries the product
                  // id, for example "10-7-3" for item 10, product 7 and tax 3, so each tax is
                  // added once to that item's product.
                  if (!reader.IsDBNull(79)) { 
                    object productTaxProductTaxableid = reader.GetValue(79); 
                    string productTaxTaxSetKey = string.Format("{0}-{1}-{2}", item.Id, item.Product.Id, productTaxProductTaxableid); 
                    if (!productTaxesSet.Contains(productTaxTaxSetKey)) { 
                      productTaxesSet.Add(productTaxTaxSetKey); 
                      var tax = new Tax { Id = productTaxProductTaxableid, Code = reader.GetNullableString(80), Name = reader.GetNullableString(81), 
                        Rate = reader.GetDecimal(82), 
                        IsFixed = reader.GetBoolean(83), IsTaxOnTotal = reader.GetBoolean(84), 
                      }; 
                      item.Product.Taxes.Add(tax); 
                    } 
                  } 
                } 
              } 
              documentTypesDictionary = null; 
              return dictionary.Values; 
            } 
          } 
          
          /// <summary>
          /// Uses the same column layout as DocumentCategoryExtractor (0 to 12). It builds a new
          /// category for every row, so types of one category do not share a category instance.
          /// </summary>
          public class DocumentTypeRowMapper : IRowMapper<DocumentType> { 
            public DocumentType Map(System.Data.IDataRecord record) { 
              return new DocumentType { 
                Id = record.GetValue(0), 
                Name = record.GetString(1), 
                Code = record.GetString(2), 
                StockDirection = (StockDirection) record.GetInt32(3), 
                EditorType = (EditorType) record.GetInt32(4), 
                PrintTemplate = record.GetNullableString(5), 
                PriceType = (PriceType) record.GetInt32(6), 
                DocumentCategory = new DocumentCategory{ Id = record.GetValue(7), Name = record.GetString(8), LanguageKey = record.GetString(11), }, 
                Warehouse = new Warehouse { 
                  Id = record.GetValue(9), 
                  Name = record.GetString(10),}, 
                LanguageKey = record.GetString(12)}; 
            } 
          } 
          
          public class FloorPlanExtractor : IDataExtractor<FloorPlan> { 
            public IEnumerable<FloorPlan> Extract(System.Data.IDataReader reader) { 
              var dictionary = new Dictionary<object, FloorPlan>(); 
              while (reader.Read()) { 
                // Rows are grouped by the floor plan id in column 0. Name and color come from the
                // first row of each plan; columns 1 and 9 on later rows are ignored.
                var floorPlanId = reader.GetValue(0); 
                if (!dictionary.ContainsKey(floorPlanId)) { 
                  var floorPlan = new FloorPlan { Id = floorPlanId, Name = reader.GetString(1), Color = reader.GetString(9) }; 
                  dictionary.Add(floorPlanId, floorPlan); 
                } 
                // A null table id in column 2 marks a plan with no tables, which is still returned
                // with an empty Items list. Every other row appends one table, with no duplicate
                // check.
                if (!reader.IsDBNull(2)) { 
                  var floorPlanTable = new FloorPlanTable { 
                    Id = reader.GetValue(2), 
                    Name = reader.GetString(3), 
                    X = reader.GetDouble(4), Y = reader.GetDouble(5), Width = reader.GetDouble(6), Height = reader.GetDouble(7), IsRound = reader.GetBoolean(8) 
                  }; 
                  dictionary[floorPlanId].Items.Add(floorPlanTable); 
                } 
              } 
              return dictionary.Values; 
            } 
          } 
          
          public class OrderTotalRowMapper : IRowMapper<OrderTotal> { 
            public OrderTotal Map(System.Data.IDataRecord record) { 
              var entity = new OrderTotal { OrderNumber = record.GetString(0), Total = record.ToDecimal(1), 
                User = new User { 
                  Id = record.GetValue(2), 
                  FirstName = record.GetNullableString(3), 
                  LastName = record.GetNullableString(4), 
                }, 
              }; 
              // The customer is built from columns 5 and 6 only when column 5 holds an id;
              // otherwise Customer is null.
              if (!record.IsDBNull(5)) { 
                entity.Customer = new Customer { 
                  Id = record.GetValue(5), 
                  Name = record.GetNullableString(6),}; 
                }
 else { 
                  entity.Customer = null; 
                } 
                return entity; 
              } 
            } 
            
            public class BarcodeRowMapper : IRowMapper<Barcode> { 
              public Barcode Map(System.Data.IDataRecord record) { 
                // The barcode text in column 1 goes to the constructor, and the id in column 0 is
                // set afterwards.
                return new Barcode(record.GetString(1)) { Id = record.GetValue(0)}; 
              } 
            } 
            
            public class FiscalProductRowMapper : IRowMapper<Product> { 
              public Product Map(System.Data.IDataRecord record) { 
                // Builds a minimal product: PLU, name, one tax carrying only its code, and a
                // price. The price is read as a double and converted to decimal, so column 3 must
                // be readable with GetDouble.
                var product = new Product(); 
                product.PLU = record.GetInt32(0); 
                product.Name = record.GetString(1); 
                product.Taxes = new TaxList(new Tax[] { new Tax { Code = record.GetNullableString(2) } }); 
                product.Price = Convert.ToDecimal(record.GetDouble(3)); 
                return product; 
              } 
            } 
            
            public class OrderExtractor : IDataExtractor<Order> { 
              /// <summary>
              /// Reads the rows of one order in OrderRepository's column order; the header comes
              /// from the first row, and a repeated item row only adds a further product tax.
              /// </summary>
              public IEnumerable<Order> Extract(System.Data.IDataReader reader) {
                // Maps each order item id to its item, so a row that repeats an item only adds a
                // tax to it.
                var items = new Dictionary<object, OrderItem>();
                Order order = null;
                while (reader.Read()) {
                  // Only the first row builds the order header, and every later row is treated as
                  // belonging to the same order. If the reader has no rows, order stays null and
                  // the returned list holds one null entry.
                  if (order == null) {
                    order = new Order {
                      Id = reader.GetValue(0),
                      OrderNumber = reader.GetNullableString(1),
                      User = new User { Id = reader.GetValue(2) },
                      Discount = new Discount(reader.ToDecimal(3), (DiscountType) reader.GetInt32(4), ApplicationData.Instance.DiscountApplyRule),
                      Customer = reader.IsDBNull(34) ? null : new Customer {
                        Id = reader.GetValue(34),
                        Name = reader.GetNullableString(35),
                        IsTaxExempt = reader.GetBoolean(36)}};
                    // Tax exemption is set only when a customer exists and its flag is true. With
                    // no customer, the null-conditional gives null, which is not equal to true.
                    order.IsTaxExemptionApplied = order.Customer?.IsTaxExempt == true;
                  }
                  var orderItemId = reader.GetValue(5);
                  if (!items.ContainsKey(orderItemId)) {
                    // OrderNumber and UserId are copied from the header built on the first row, so
                    // every item carries the order's values.
                    var item = new OrderItem {
                      OrderNumber = order.OrderNumber,
                      UserId = order.User.Id,
                      Id = orderItemId,
                      RoundNumber = reader.GetInt32(6),
                      Quantity = reader.ToDecimal(7),
                      Price = reader.ToDecimal(8),
                      IsLocked = reader.GetBoolean(9),
                      Discount = new Discount(reader.ToDecimal(10), (DiscountType) reader.GetInt32(11), ApplicationData.Instance.DiscountApplyRule),
                      IsFeatured = reader.GetBoolean(12),
                      DateCreated = reader.GetDateTime(13),
                      Product = new Product {
                        Id = reader.GetValue(14),
                        Group = reader.IsDBNull(15) ? null : new ProductGroup { Id = reader.GetValue(15) },
                        Name = reader.GetString(16),
                        Code = reader.GetNullableString(17),
                        PLU = reader.GetInt32(18),
                        Price = reader.ToDecimal(19),
                        MeasurementUnit = reader.IsDBNull(20) ? null : new MeasurementUnit { Name = reader.GetString(20) },
                        IsPriceChangeAllowed = reader.GetBoolean(21),
                        IsService = reader.GetBoolean(22),
                        IsUsingDefaultQuantity = reader.GetBoolean(23),
                        IsTaxInclusivePrice = reader.GetBoolean(24),
                        Cost = reader.ToDecimal(31)},
                      Bundle = reader.GetNullableString(32),
                      Comment = reader.GetNullableString(33),
                      DiscountAppliedType = (DiscountAppliedType) reader.GetInt32(37)};
                    items.Add(orderItemId, item);
                    order.Add(item);
                    // The flag is only ever set here, never cleared. One item with a customer
                    // discount is enough to mark the whole order.
                    if (item.DiscountAppliedType == DiscountAppliedType.CustomerDiscount) order.IsCustomerDiscountSet = true;
                  }
                  // Taxes reach the order item unless the customer is tax exempt. A null customer
                  // counts as not exempt, so its items receive taxes. The product receives the tax
                  // in every case.
                  AddProductTax(reader, items, orderItemId, order.Customer?.IsTaxExempt != true);
                }
                // The result always holds exactly one entry, since this extractor reads a single
                // order.
                return new List<Order> { order };
              }

              /// <summary>
              /// The order item must already be in the dictionary under orderItemId; otherwise the
              /// lookup throws KeyNotFoundException. A null tax id in column 25 adds nothing.
              /// </summary>
              private static void AddProductTax(System.Data.IDataReader reader, Dictionary<object, OrderItem> idToOrderItemDictionary, object orderItemId, bool addTaxesToOrderItem) { 
                // Product taxes are not deduplicated here, unlike DocumentExtractor. Each row with
                // a non-null tax id appends one tax, so an item spread over two tax rows gets two
                // taxes. The cast requires Product.Taxes to be a List<Tax> at runtime.
                if (!reader.IsDBNull(25)) { 
                  var tax = new Tax { 
                    Id = reader.GetValue(25), 
                    Name = reader.GetString(26), 
                    Rate = reader.GetDecimal(27), 
                    Code = reader.GetNullableString(28), 
                    IsFixed = reader.GetBoolean(29), 
                    IsTaxOnTotal = reader.GetBoolean(30)}; 
                    ((List<Tax>)idToOrderItemDictionary[orderItemId].Product.Taxes).Add(tax); 
                    // The same Tax instance is added to both the product's list and the item's
                    // list, so a change to it shows in both.
                    if (addTaxesToOrderItem) { 
                      ((List<Tax>)idToOrderItemDictionary[orderItemId].Taxes).Add(tax); 
                    } 
                  } 
                } 
              } 
              
              public class PaymentRowMapper : IRowMapper<Payment> { 
                public Payment Map(System.Data.IDataRecord record) { 
                  // The columns do not follow member order. OpenCashDrawer is read from column 6,
                  // after Amount in column 4 and Date in column 5.
                  return new Payment { 
                    Id = record.GetValue(0), 
                    PaymentType = new PaymentType { 
                      Id = record.GetValue(1), 
                      Name = record.GetString(2), 
                      MarkAsPaid = record.GetBoolean(3), 
                      OpenCashDrawer = record.GetBoolean(6)}, 
                    Amount = record.ToDecimal(4), 
                    Date = record.GetDateTime(5)}; 
                } 
              } 
            } 
