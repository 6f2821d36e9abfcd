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
  public class EntityDateRowMapper : IRowMapper<EntityDate> { 
    /// <summary>
    /// Column 0 is kept as an untyped object, and column 1 may be null.
    /// </summary>
    public EntityDate Map(System.Data.IDataRecord record) { 
      return new EntityDate(record.GetValue(0), record.GetValueOrDefault<DateTime?>(1)); 
    } 
  } 
  
  public class CompanyRowMapper : IRowMapper<Company> { 
    public Company Map(System.Data.IDataRecord record) { 
      var company = new Company { 
        Id = record.GetValue(0), 
        Name = record.GetString(1), 
        StreetName = record.GetNullableString(8), 
        AdditionalStreetName = record.GetNullableString(14), 
        BuildingNumber = record.GetNullableString(17), 
        PlotIdentification = record.GetNullableString(4), 
        CitySubdivisionName = record.GetNullableString(21), 
        PostalCode = record.GetNullableString(15), 
        City = record.GetNullableString(23), 
        CountrySubentity = record.GetNullableString(24), 
        Country = new Country { 
          Id = record.GetValue(25), 
          Code = record.GetNullableString(26), 
          Name = record.GetString(27),}, 
        TaxNumber = record.GetNullableString(28), 
        Email = record.GetNullableString(29), 
        PhoneNumber = record.GetNullableString(30), 
        Logo = record.IsDBNull(22) ? null : record[22] as byte[], 
        BankAccount = new BankAccount { 
          Number = record.GetNullableString(32), 
          BankDetails = record.GetNullableString(33), 
        },}; 
      return company; 
    } 
  } 
  
  public class CustomerDiscountRowMapper : IRowMapper<CustomerDiscount> { 
    public CustomerDiscount Map(System.Data.IDataRecord record) { 
      var discountTarget = (DiscountTarget) record.GetInt32(0); 
      var itemId = record.GetValue(1); 
      PosItem productOrGroup; 
      // Any target other than Product, including values the enum does not name, is mapped to a
      // product group with the same id and name.
      if (discountTarget == DiscountTarget.Product) { 
        productOrGroup = new Product { 
          Id = itemId, 
          Name = record.GetString(14),}; 
      }
 else { 
        productOrGroup = new ProductGroup { 
          Id = itemId, 
          Name = record.GetString(14)}; 
      } 
      
      return new CustomerDiscount { 
        DiscountType = discountTarget, 
        Value = record.ToDecimal(8), 
        Item = productOrGroup 
      }; 
    } 
  } 
  
  public class CustomerRowMapper : IRowMapper<Customer> { 
    public Customer Map(System.Data.IDataRecord record) { 
      var customer = new Customer { 
        Id = record.GetValue(0), Code = record.GetNullableString(1), 
        Name = record.GetString(8), 
        TaxNumber = record.GetNullableString(14), 
        StreetName = record.GetNullableString(17), 
        AdditionalStreetName = record.GetNullableString(4), 
        BuildingNumber = record.GetNullableString(21), 
        PlotIdentification = record.GetNullableString(15), 
        CitySubdivisionName = record.GetNullableString(23), 
        PostalCode = record.GetNullableString(24), 
        City = record.GetNullableString(25), 
        CountrySubentity = record.GetNullableString(26),}; 
      // A null country id leaves Country null, and the country code and name columns are then
      // never read.
      if (!record.IsDBNull(27)) { 
        customer.Country = new Country { Id = record.GetValue(27), Code = record.GetNullableString(28), Name = record.GetString(29),}; 
      }
 else { 
        customer.Country = null; 
      } 
      
      customer.Email = record.GetNullableString(30); 
      customer.PhoneNumber = record.GetNullableString(22); 
      customer.IsEnabled = record.GetBoolean(32); 
      customer.IsCustomer = record.GetBoolean(33); 
      customer.IsSupplier = record.GetBoolean(34); 
      customer.DueDatePeriod = record.GetInt32(31); 
      customer.IsTaxExempt = record.GetBoolean(37); 
      customer.DateCreated = record.GetValueOrDefault<DateTime?>(38); 		
      customer.DateUpdated = record.GetValueOrDefault<DateTime?>(36); 		
      return customer; 
    } 
  } 
  
  public class DocumentCategoryExtractor : IDataExtractor<DocumentCategory> { 
    public IEnumerable<DocumentCategory> Extract(System.Data.IDataReader reader) { 
      // Rows are grouped by the category id in column 15. The category name and language key come
      // from the first row of each category, and every row adds one document type to it.
      var dictionary = new Dictionary<object, DocumentCategory>(); 
      while (reader.Read()) { 
        var documentCategoryId = reader.GetValue(15); 
        DocumentCategory documentCategory = null; 
        if (dictionary.ContainsKey(documentCategoryId)) { 
          documentCategory = dictionary[documentCategoryId]; 
        }
 else { 
          documentCategory = new DocumentCategory(documentCategoryId, reader.GetString(23)) {LanguageKey = reader.GetString(26)}; 
          dictionary.Add(documentCategoryId, documentCategory); 
        } 
        
        documentCategory.DocumentTypes.Add(new DocumentType { 
          Id = reader.GetValue(0), 
          Name = reader.GetString(1), 
          Code = reader.GetString(8), 
          StockDirection = (StockDirection) reader.GetInt32(14), 
          EditorType = (EditorType) reader.GetInt32(17), 
          PrintTemplate = reader.GetNullableString(4), 
          PriceType = (PriceType) reader.GetInt32(21), 
          DocumentCategory = documentCategory, 
          Warehouse = new Warehouse { 
            Id = reader.GetValue(24), 
            Name = reader.GetString(25),}, 
          LanguageKey = reader.GetString(27)}); 
      } 
      return dictionary.Values; 
    } 
  } 
  
  public class DocumentExtractor : IDataExtractor<Document> { 
    public IEnumerable<Document> Extract(System.Data.IDataReader reader) { 
      var dictionary = new Dictionary<object, Document>(); 
      Dictionary<object, DocumentType> documentTypesDictionary = new Dictionary<object, DocumentType>(); 
      Dictionary<object, DocumentItem> itemsDictionary = new Dictionary<object, DocumentItem>(); 
      HashSet<string> taxableItemTaxesSet = new HashSet<string>(); 
      HashSet<string> productTaxesSet = new HashSet<string>(); 
      // The reader returns one joined row per combination of document, item, item tax and product
      // tax, so a document, item or tax can appear on many rows. The dictionaries and sets below
      // make sure each is built only once, from the first row that carries it.
      while (reader.Read()) { 
        var documentId = reader.GetValue(0); 
        Document doc = null; 
        if (!dictionary.ContainsKey(documentId)) { 
          Customer customer; 
          // A null customer id leaves Customer null; the customer columns from 17 to 53 are read
          // only when this id is present.
          if (!reader.IsDBNull(14)) { 
            customer = new Customer { 
              Id = reader.GetValue(14), 
              Name = reader.GetNullableString(17), 
              TaxNumber = reader.GetNullableString(39), 
              StreetName = reader.GetNullableString(40), 
              PostalCode = reader.GetNullableString(41), 
              City = reader.GetNullableString(42), 
              Code = reader.GetNullableString(43), 
              PhoneNumber = reader.GetNullableString(44), 
              Email = reader.GetNullableString(45), 
              AdditionalStreetName = reader.GetNullableString(46), 
              BuildingNumber = reader.GetNullableString(47), 
              PlotIdentification = reader.GetNullableString(48), 
              CitySubdivisionName = reader.GetNullableString(49), 
              CountrySubentity = reader.GetNullableString(50), }; 
              if (!reader.IsDBNull(51)) { 
                customer.Country = new Country { 
                  Id = reader.GetValue(51), 
                  Code = reader.GetNullableString(52), 
                  Name = reader.GetNullableString(53),};
                 } else { 
                   customer.Country = null; 
                 } 
          }
 else { 
            customer = null; 
          } 
          
          DocumentType documentType = null; 
          // All documents of the same type share one DocumentType instance. Its fields come from
          // the first row of that type, and later rows do not update it.
          object documentTypeId = reader.GetValue(54); 
          if (documentTypesDictionary.ContainsKey(documentTypeId)) { 
            documentType = documentTypesDictionary[documentTypeId]; 
          }
 else { 
            documentType = new DocumentType { 
              Id = documentTypeId, 
              Code = reader.GetString(55), 
              Name = reader.GetString(56), 
              StockDirection = (StockDirection) reader.GetInt32(57), 
              EditorType = (EditorType) reader.GetInt32(58), 
              PrintTemplate = reader.GetNullableString(59), 
              DocumentCategory = new DocumentCategory(reader.GetValue(60), reader.GetString(61)) {LanguageKey = reader.GetString(62)}, 
              PriceType = (PriceType) reader.GetInt32(63), 
              LanguageKey = reader.GetString(64), 
            }; 
            documentTypesDictionary.Add(documentTypeId, documentType); 
          } 
          
          doc = new Document { 
            Id = documentId, Number = reader.GetString(1), 
            User = new User { Id = reader.GetValue(8), FirstName = reader.GetNullableString(65), LastName = reader.GetNullableString(66), 
            }, 
            Customer = customer, 
            OrderNumber = reader.GetNullableString(4), 
            Date = reader.GetDateTime(21), 
            StockDate = reader.GetDateTime(15), 
            Total = reader.ToDecimal(23), 
            ReferenceDocumentNumber = reader.GetNullableString(24), 
            DateCreated = reader.GetDateTime(25), 
            DateUpdated = reader.GetDateTime(26), 
            PaymentTypesNames = reader.GetNullableString(67), 
            DocumentType = documentType, 
            Warehouse = new Warehouse { Id = reader.GetValue(68), Name = reader.GetString(69), }, 
            InternalNote = reader.GetNullableString(70), 
            Note = reader.GetNullableString(71), 
            DueDate = reader.GetDateTime(72), 
            Discount = new Discount(reader.ToDecimal(73), (DiscountType)reader.GetInt32(74), (DiscountApplyRule)reader.GetInt32(75)), 
            PaidStatus = (PaidStatus)reader.GetInt32(76) }; 
          // A null register id leaves CashRegister null. When present, the id must be a 32-bit
          // integer column, because it is read with GetInt32.
          if (!reader.IsDBNull(77)) { 
            doc.CashRegister = new CashRegister { 
              Id = reader.GetInt32(77), 
              Name = reader.GetNullableString(78),}; 
          }
 else { 
            doc.CashRegister= null; 
          } 
          dictionary.Add(documentId, doc); 
        }
 else { 
          doc = dictionary[documentId]; 
        } 
        // A null item id means the document has no items. The document is still returned, with an
        // empty item list.
        if (!reader.IsDBNull(27)) { 
          var itemId = reader.GetValue(27); 
          DocumentItem item = null; 
          // Items are keyed by their own id across the whole result, not per document. An item
          // already seen is reused and is not added to the document's item list a second time.
          if (!itemsDictionary.TryGetValue(itemId, out item)) { 
            item = new DocumentItem { 
              Id = itemId, Quantity = reader.ToDecimal(28), 
              ExpectedQuantity = reader.ToDecimal(29), 
              Discount = new Discount(reader.ToDecimal(30), (DiscountType)reader.GetInt32(79), (DiscountApplyRule)reader.GetInt32(80)), 
              Price = reader.ToDecimal(32), 
              Package = Package.Default, 
              Product = new Product { 
                Id = reader.GetValue(81), Name = reader.GetString(82), Code = reader.GetNullableString(83), 
                IsService = reader.GetBoolean(84), 
                IsPriceChangeAllowed = reader.GetBoolean(85), 
                IsUsingDefaultQuantity = reader.GetBoolean(86), 
                MeasurementUnit = new MeasurementUnit { 
                  Name = reader.GetNullableString(2),}, 
                PLU = reader.GetInt32(35), 
                Package = Package.Default, 
                Cost = reader.ToDecimalOrZero(87), 
                Price = reader.ToDecimalOrZero(88),
                IsTaxInclusivePrice = reader.GetBoolean(89),
                LastPurchasePrice = reader.ToDecimal(90),
                Markup = reader.GetDecimalOrZero(91)
              }
            }; 

            itemsDictionary.Add(itemId, item); 
                      doc.Items.Add(item); 
                  } 
                  if (!reader.IsDBNull(33)) { 
                    object taxableItemTaxableid = reader.GetValue(33); 
                    // The key joins item id and tax id, so the same tax on two different items is
                    // kept on both. A repeat of the same pair, caused by the product tax join
                    // multiplying rows, is skipped. For example, item 7 with tax 3 gives the key
                    // "7-3".
                    string taxableItemTaxTaxableItemSetKey = string.Format("{0}-{1}", item.Id, taxableItemTaxableid); 
                    if (!taxableItemTaxesSet.Contains(taxableItemTaxTaxableItemSetKey)) { 
                      taxableItemTaxesSet.Add(taxableItemTaxTaxableItemSetKey); 
                      var tax = new Tax { Id = taxableItemTaxableid, Code = reader.GetNullableString(34), Name = reader.GetNullableString(31), 
                        Rate = reader.GetDecimal(37), 
                        IsFixed = reader.GetBoolean(38), IsTaxOnTotal = reader.GetBoolean(36)}; 
                      ((List<Tax>)item.Taxes).Add(tax); 
                    } 
                  } 
                  
                  if (!reader.IsDBNull(92)) { 
                    object productTaxProductTaxableid = reader.GetValue(92); 
                    // The product id is part of the key as well as the item id and tax id, giving
                    // keys such as "7-12-3" for item 7, product 12 and tax 3.
                    string productTaxTaxSetKey = string.Format("{0}-{1}-{2}", item.Id, item.Product.Id, productTaxProductTaxableid); 
                    if (!productTaxesSet.Contains(productTaxTaxSetKey)) { 
                      productTaxesSet.Add(productTaxTaxSetKey); 
                      var tax = new Tax { Id = productTaxProductTaxableid, Code = reader.GetNullableString(93), Name = reader.GetNullableString(94), 
                        Rate = reader.GetDecimal(95), 
                        IsFixed = reader.GetBoolean(96), IsTaxOnTotal = reader.GetBoolean(97), 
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
          
          public class DocumentTypeRowMapper : IRowMapper<DocumentType> { 
            public DocumentType Map(System.Data.IDataRecord record) { 
              return new DocumentType { 
                Id = record.GetValue(0), 
                Name = record.GetString(1), 
                Code = record.GetString(8), 
                StockDirection = (StockDirection) record.GetInt32(14), 
                EditorType = (EditorType) record.GetInt32(17), 
                PrintTemplate = record.GetNullableString(4), 
                PriceType = (PriceType) record.GetInt32(21), 
                DocumentCategory = new DocumentCategory{ Id = record.GetValue(15), Name = record.GetString(23), LanguageKey = record.GetString(26), }, 
                Warehouse = new Warehouse { 
                  Id = record.GetValue(24), 
                  Name = record.GetString(25),}, 
                LanguageKey = record.GetString(27)}; 
            } 
          } 
          
          public class FloorPlanExtractor : IDataExtractor<FloorPlan> { 
            public IEnumerable<FloorPlan> Extract(System.Data.IDataReader reader) { 
              // Tables arrive through a join, so a floor plan repeats on every row that has one of
              // its tables. The plan's name and color are taken from its first row only.
              var dictionary = new Dictionary<object, FloorPlan>(); 
              while (reader.Read()) { 
                var floorPlanId = reader.GetValue(0); 
                if (!dictionary.ContainsKey(floorPlanId)) { 
                  var floorPlan = new FloorPlan { Id = floorPlanId, Name = reader.GetString(1), Color = reader.GetString(24) }; 
                  dictionary.Add(floorPlanId, floorPlan); 
                } 
                // A null table id marks a floor plan with no tables. The plan is still returned,
                // with an empty Items list.
                if (!reader.IsDBNull(8)) { 
                  var floorPlanTable = new FloorPlanTable { 
                    Id = reader.GetValue(8), 
                    Name = reader.GetString(14), 
                    X = reader.GetDouble(17), Y = reader.GetDouble(4), Width = reader.GetDouble(21), Height = reader.GetDouble(15), IsRound = reader.GetBoolean(23) 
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
                  Id = record.GetValue(8), 
                  FirstName = record.GetNullableString(14), 
                  LastName = record.GetNullableString(17), 
                }, 
              }; 
              // An order with no customer id gets a null Customer rather than an empty one.
              if (!record.IsDBNull(4)) { 
                entity.Customer = new Customer { 
                  Id = record.GetValue(4), 
                  Name = record.GetNullableString(21),}; 
                }
 else { 
                  entity.Customer = null; 
                } 
                return entity; 
              } 
            } 
            
            public class BarcodeRowMapper : IRowMapper<Barcode> { 
              public Barcode Map(System.Data.IDataRecord record) { 
                // The barcode text is passed to the constructor, and the id is set afterwards.
                return new Barcode(record.GetString(1)) { Id = record.GetValue(0)}; 
              } 
            } 
            
            public class FiscalProductRowMapper : IRowMapper<Product> { 
              public Product Map(System.Data.IDataRecord record) { 
                var product = new Product(); 
                product.PLU = record.GetInt32(0); 
                product.Name = record.GetString(1); 
                // Only the tax code is filled in. The rate, id and other tax fields stay at their
                // defaults.
                product.Taxes = new TaxList(new Tax[] { new Tax { Code = record.GetNullableString(8) } }); 
                // The column is read as a double. Convert.ToDecimal keeps at most 15 significant
                // digits, so a stored 0.1 becomes exactly 0.1m.
                product.Price = Convert.ToDecimal(record.GetDouble(14)); 
                return product; 
              } 
            } 
            
            public class OrderExtractor : IDataExtractor<Order> { 
              /// <summary>
              /// The order item must already be in the dictionary under orderItemId; otherwise the
              /// lookup throws KeyNotFoundException. A null tax id in column 82 adds nothing.
              /// </summary>
              private static void AddProductTax(System.Data.IDataReader reader, Dictionary<object, OrderItem> idToOrderItemDictionary, object orderItemId, bool addTaxesToOrderItem) { 
                if (!reader.IsDBNull(82)) { 
                  var tax = new Tax { 
                    Id = reader.GetValue(82), 
                    Name = reader.GetString(83), 
                    Rate = reader.GetDecimal(84), 
                    Code = reader.GetNullableString(85), 
                    IsFixed = reader.GetBoolean(86), 
                    IsTaxOnTotal = reader.GetBoolean(2)}; 
                    ((List<Tax>)idToOrderItemDictionary[orderItemId].Product.Taxes).Add(tax); 
                    // When this flag is set, the same Tax instance goes into both the product's
                    // and the order item's list, so a change made through one list shows in the
                    // other.
                    if (addTaxesToOrderItem) { 
                      ((List<Tax>)idToOrderItemDictionary[orderItemId].Taxes).Add(tax); 
                    } 
                  } 
                } 
              } 
              
              public class PaymentRowMapper : IRowMapper<Payment> { 
                public Payment Map(System.Data.IDataRecord record) { 
                  return new Payment { 
                    Id = record.GetValue(0), 
                    PaymentType = new PaymentType { 
                      Id = record.GetValue(1), 
                      Name = record.GetString(8), 
                      MarkAsPaid = record.GetBoolean(14), 
                      OpenCashDrawer = record.GetBoolean(21)}, 
                    Amount = record.ToDecimal(17), 
                    Date = record.GetDateTime(4)}; 
                } 
              } 
            } 
