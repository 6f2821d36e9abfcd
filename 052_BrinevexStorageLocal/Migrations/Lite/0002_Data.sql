-- Rows the program looks up without creating them.

-- The first user, so that someone can log in (UserRepository.GetUser matches the SHA-256 hex of
-- the password): password "admin", highest access level.
INSERT INTO User (Id, FirstName, LastName, AccessLevel, Password, IsEnabled) VALUES (1, 'Admin', NULL, 9, '8C6976E5B5410415BDE908BD4DEE15DFB167A9C873FC4BB8A81F6F2AB448A918', 1);

-- The default customer: CustomerService.GetDefaultCustomer reads Id 1, and a database reset keeps it.
INSERT INTO Customer (Id, Name, IsEnabled, IsCustomer, IsSupplier) VALUES (1, 'Customer', 1, 1, 0);

-- Document types join their category and warehouse. DocumentService takes the categories by
-- Id (1 purchase, 2 sales, 3 inventory count), the sale and refund as the sales types with
-- stock going out (2) and in (1); purchases are DocumentTypeId 1 (moving average price) and
-- inventory counts DocumentTypeId 3. A document prints through its type's PrintTemplate, a
-- template of Templates/Ltr or Templates/Rtl: "Invoice" (which the A5 and KSA resolvers know),
-- "Refund" for the refund.
INSERT INTO Warehouse (Id, Name) VALUES (1, 'Warehouse');

INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (1, 'Purchase', 'DocumentCategory.Purchase');
INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (2, 'Sales', 'DocumentCategory.Sales');
INSERT INTO DocumentCategory (Id, Name, LanguageKey) VALUES (3, 'Inventory count', 'DocumentCategory.InventoryCount');

INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (1, 'Purchase', 'PUR', 1, 0, 0, 1, 1, 'DocumentType.Purchase', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (2, 'Sale', 'INV', 2, 0, 1, 2, 1, 'DocumentType.Sale', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (3, 'Inventory count', 'CNT', 1, 1, 0, 3, 1, 'DocumentType.InventoryCount', 'Invoice');
INSERT INTO DocumentType (Id, Name, Code, StockDirection, EditorType, PriceType, DocumentCategoryId, WarehouseId, LanguageKey, PrintTemplate) VALUES (4, 'Refund', 'REF', 1, 0, 1, 2, 1, 'DocumentType.Refund', 'Refund');

-- The default payment type (MainViewModel.DefaultPaymentType, the first enabled one by ordinal),
-- so that a fresh database has something to pay with.
INSERT INTO PaymentType (Id, Name, Code, IsChangeAllowed, Ordinal, IsEnabled, OpenCashDrawer, MarkAsPaid) VALUES (1, 'Cash', 'CASH', 1, 0, 1, 1, 1);

-- The Z report 0 that SystemRepository.ResetDatabase also puts back: open documents are those
-- after the last report's ToDocumentId.
INSERT INTO ZReport (Number, FromDocumentId, ToDocumentId) VALUES (0, 0, 0);
