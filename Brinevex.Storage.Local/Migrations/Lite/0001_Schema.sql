-- Tables of Brinevex.Storage.Local. Foreign keys stand where a delete has to fail with a
-- constraint error (user, payment type, product, product group in use) or has to take its rows
-- with it (document, order, floor plan, product taxes and barcodes).

CREATE TABLE User (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FirstName TEXT,
    LastName TEXT,
    AccessLevel INTEGER NOT NULL DEFAULT 0,
    Password TEXT,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    Email TEXT
);

CREATE TABLE SecurityKey (
    Name TEXT PRIMARY KEY,
    Level INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Counter (
    Name TEXT PRIMARY KEY,
    Value INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ApplicationProperty (
    Name TEXT PRIMARY KEY,
    Value TEXT
);

CREATE TABLE Template (
    Name TEXT PRIMARY KEY,
    Value TEXT
);

CREATE TABLE Country (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Code TEXT
);

CREATE TABLE Company (
    Id INTEGER PRIMARY KEY,
    Name TEXT,
    StreetName TEXT,
    AdditionalStreetName TEXT,
    BuildingNumber TEXT,
    PlotIdentification TEXT,
    CitySubdivisionName TEXT,
    PostalCode TEXT,
    City TEXT,
    CountrySubentity TEXT,
    CountryId INTEGER,
    TaxNumber TEXT,
    Email TEXT,
    PhoneNumber TEXT,
    Logo BLOB,
    BankAccountNumber TEXT,
    BankDetails TEXT
);

CREATE TABLE Tax (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    Name TEXT NOT NULL,
    Rate NUMERIC NOT NULL DEFAULT 0,
    IsFixed BOOLEAN NOT NULL DEFAULT 0,
    IsTaxOnTotal BOOLEAN NOT NULL DEFAULT 0,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1
);

-- Read by VATRateRepository only.
CREATE TABLE VATRate (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    Rate NUMERIC NOT NULL DEFAULT 0,
    Code TEXT
);

CREATE TABLE PaymentType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Code TEXT,
    IsCustomerRequired BOOLEAN NOT NULL DEFAULT 0,
    IsFiscal BOOLEAN NOT NULL DEFAULT 0,
    IsSlipRequired BOOLEAN NOT NULL DEFAULT 0,
    IsChangeAllowed BOOLEAN NOT NULL DEFAULT 0,
    Ordinal INTEGER NOT NULL DEFAULT 0,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    IsQuickPayment BOOLEAN NOT NULL DEFAULT 0,
    OpenCashDrawer BOOLEAN NOT NULL DEFAULT 0,
    ShortcutKey TEXT,
    MarkAsPaid BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE Warehouse (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL
);

CREATE TABLE DocumentCategory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    LanguageKey TEXT NOT NULL
);

CREATE TABLE DocumentType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Code TEXT NOT NULL,
    StockDirection INTEGER NOT NULL DEFAULT 0,
    EditorType INTEGER NOT NULL DEFAULT 0,
    PrintTemplate TEXT,
    PriceType INTEGER NOT NULL DEFAULT 0,
    DocumentCategoryId INTEGER NOT NULL REFERENCES DocumentCategory (Id),
    WarehouseId INTEGER NOT NULL REFERENCES Warehouse (Id),
    LanguageKey TEXT NOT NULL
);

CREATE TABLE Customer (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code TEXT,
    Name TEXT NOT NULL,
    TaxNumber TEXT,
    StreetName TEXT,
    AdditionalStreetName TEXT,
    BuildingNumber TEXT,
    PlotIdentification TEXT,
    CitySubdivisionName TEXT,
    PostalCode TEXT,
    City TEXT,
    CountrySubentity TEXT,
    CountryId INTEGER,
    Email TEXT,
    PhoneNumber TEXT,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    IsCustomer BOOLEAN NOT NULL DEFAULT 1,
    IsSupplier BOOLEAN NOT NULL DEFAULT 0,
    DueDatePeriod INTEGER NOT NULL DEFAULT 0,
    IsTaxExempt BOOLEAN NOT NULL DEFAULT 0,
    DateCreated DATETIME,
    DateUpdated DATETIME
);

CREATE TABLE CustomerDiscount (
    CustomerId INTEGER NOT NULL REFERENCES Customer (Id) ON DELETE CASCADE,
    Type INTEGER NOT NULL DEFAULT 0,
    Uid INTEGER NOT NULL DEFAULT 0,
    Value NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE LoyaltyCard (
    CustomerId INTEGER NOT NULL REFERENCES Customer (Id) ON DELETE CASCADE,
    CardNumber TEXT NOT NULL
);

CREATE TABLE ProductGroup (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ParentGroupId INTEGER,
    Color TEXT,
    Image BLOB,
    Rank INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Product (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductGroupId INTEGER REFERENCES ProductGroup (Id),
    Name TEXT NOT NULL,
    Code TEXT,
    PLU INTEGER NOT NULL DEFAULT 0,
    Price NUMERIC NOT NULL DEFAULT 0,
    IsTaxInclusivePrice BOOLEAN NOT NULL DEFAULT 1,
    MeasurementUnit TEXT,
    IsPriceChangeAllowed BOOLEAN NOT NULL DEFAULT 0,
    IsService BOOLEAN NOT NULL DEFAULT 0,
    IsUsingDefaultQuantity BOOLEAN NOT NULL DEFAULT 1,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    AgeRestriction INTEGER,
    Description TEXT,
    Cost NUMERIC NOT NULL DEFAULT 0,
    LastPurchasePrice NUMERIC NOT NULL DEFAULT 0,
    Markup NUMERIC NOT NULL DEFAULT 0,
    Image BLOB,
    Color TEXT,
    Rank INTEGER NOT NULL DEFAULT 0,
    DateCreated DATETIME,
    DateUpdated DATETIME
);

CREATE TABLE ProductTax (
    ProductId INTEGER NOT NULL REFERENCES Product (Id) ON DELETE CASCADE,
    TaxId INTEGER NOT NULL,
    PRIMARY KEY (ProductId, TaxId)
);

CREATE TABLE Barcode (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductId INTEGER NOT NULL REFERENCES Product (Id) ON DELETE CASCADE,
    Value TEXT NOT NULL
);

CREATE TABLE ProductComment (
    ProductId INTEGER NOT NULL REFERENCES Product (Id) ON DELETE CASCADE,
    Comment TEXT NOT NULL
);

CREATE TABLE FiscalItem (
    PLU INTEGER PRIMARY KEY,
    Name TEXT,
    TaxCode TEXT
);

CREATE TABLE Stock (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductId INTEGER NOT NULL,
    Quantity NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE Document (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Number TEXT NOT NULL,
    UserId INTEGER NOT NULL REFERENCES User (Id),
    CustomerId INTEGER,
    ReferenceDocumentNumber TEXT,
    OrderNumber TEXT,
    Date DATETIME NOT NULL,
    DueDate DATETIME,
    StockDate DATETIME,
    Total NUMERIC NOT NULL DEFAULT 0,
    InternalNote TEXT,
    Note TEXT,
    DateCreated DATETIME,
    DateUpdated DATETIME,
    DocumentTypeId INTEGER NOT NULL REFERENCES DocumentType (Id),
    WarehouseId INTEGER NOT NULL REFERENCES Warehouse (Id),
    Discount NUMERIC NOT NULL DEFAULT 0,
    DiscountType INTEGER NOT NULL DEFAULT 0,
    DiscountApplyRule INTEGER NOT NULL DEFAULT 0,
    PaidStatus INTEGER NOT NULL DEFAULT 0,
    IsClockedOut BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE DocumentItem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DocumentId INTEGER NOT NULL REFERENCES Document (Id) ON DELETE CASCADE,
    ProductId INTEGER NOT NULL REFERENCES Product (Id),
    Quantity NUMERIC NOT NULL DEFAULT 0,
    ExpectedQuantity NUMERIC NOT NULL DEFAULT 0,
    Discount NUMERIC NOT NULL DEFAULT 0,
    DiscountType INTEGER NOT NULL DEFAULT 0,
    DiscountApplyRule INTEGER NOT NULL DEFAULT 0,
    PriceBeforeTax NUMERIC NOT NULL DEFAULT 0,
    Price NUMERIC NOT NULL DEFAULT 0,
    PriceAfterDiscount NUMERIC NOT NULL DEFAULT 0,
    PriceBeforeTaxAfterDiscount NUMERIC NOT NULL DEFAULT 0,
    Total NUMERIC NOT NULL DEFAULT 0,
    ProductCost NUMERIC NOT NULL DEFAULT 0,
    TotalAfterDocumentDiscount NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE DocumentItemTax (
    DocumentItemId INTEGER NOT NULL REFERENCES DocumentItem (Id) ON DELETE CASCADE,
    TaxId INTEGER NOT NULL,
    Amount NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE Payment (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DocumentId INTEGER NOT NULL REFERENCES Document (Id) ON DELETE CASCADE,
    PaymentTypeId INTEGER NOT NULL REFERENCES PaymentType (Id),
    Amount NUMERIC NOT NULL DEFAULT 0,
    Date DATETIME,
    UserId INTEGER REFERENCES User (Id),
    DateCreated DATETIME,
    ZReportId INTEGER
);

CREATE TABLE ZReport (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Number INTEGER NOT NULL DEFAULT 0,
    FromDocumentId INTEGER,
    ToDocumentId INTEGER,
    DateCreated DATETIME
);

CREATE TABLE StartingCash (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INTEGER NOT NULL REFERENCES User (Id),
    Amount NUMERIC NOT NULL DEFAULT 0,
    Description TEXT,
    StartingCashType INTEGER NOT NULL DEFAULT 0,
    ZReportNumber INTEGER,
    DateCreated DATETIME NOT NULL
);

CREATE TABLE PosOrder (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INTEGER NOT NULL REFERENCES User (Id),
    Number TEXT,
    Discount NUMERIC NOT NULL DEFAULT 0,
    DiscountType INTEGER NOT NULL DEFAULT 0,
    Total NUMERIC NOT NULL DEFAULT 0,
    CustomerId INTEGER
);

CREATE TABLE PosOrderItem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PosOrderId INTEGER NOT NULL REFERENCES PosOrder (Id) ON DELETE CASCADE,
    ProductId INTEGER NOT NULL REFERENCES Product (Id),
    RoundNumber INTEGER NOT NULL DEFAULT 0,
    Quantity NUMERIC NOT NULL DEFAULT 0,
    Price NUMERIC NOT NULL DEFAULT 0,
    Discount NUMERIC NOT NULL DEFAULT 0,
    DiscountType INTEGER NOT NULL DEFAULT 0,
    IsFeatured BOOLEAN NOT NULL DEFAULT 0,
    DateCreated DATETIME NOT NULL,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    VoidedBy INTEGER,
    Comment TEXT,
    Bundle TEXT,
    DiscountAppliedType INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE PosVoid (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    OrderNumber TEXT,
    UserId INTEGER,
    UserName TEXT,
    ProductId INTEGER,
    ProductName TEXT,
    RoundNumber INTEGER,
    Quantity NUMERIC,
    Price NUMERIC,
    Discount NUMERIC,
    DiscountType INTEGER,
    Total NUMERIC,
    IsConfirmed BOOLEAN,
    Reason TEXT,
    VoidedBy INTEGER,
    VoidedByName TEXT,
    Bundle TEXT,
    DateCreated DATETIME,
    DateVoided DATETIME
);

CREATE TABLE VoidReason (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Rank INTEGER NOT NULL DEFAULT 0,
    DateCreated DATETIME NOT NULL
);

CREATE TABLE FloorPlan (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    Color TEXT
);

CREATE TABLE FloorPlanTable (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FloorPlanId INTEGER NOT NULL REFERENCES FloorPlan (Id) ON DELETE CASCADE,
    Name TEXT NOT NULL,
    PositionX REAL NOT NULL DEFAULT 0,
    PositionY REAL NOT NULL DEFAULT 0,
    Width REAL NOT NULL DEFAULT 0,
    Height REAL NOT NULL DEFAULT 0,
    IsRound BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE PosPrinterSelection (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    [Key] TEXT NOT NULL,
    PrinterName TEXT,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE PosPrinterSelectionSettings (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PosPrinterSelectionId INTEGER NOT NULL,
    PaperWidth INTEGER NOT NULL DEFAULT 0,
    Header TEXT,
    Footer TEXT,
    FeedLines INTEGER NOT NULL DEFAULT 0,
    CutPaper BOOLEAN NOT NULL DEFAULT 0,
    PrintBitmap BOOLEAN NOT NULL DEFAULT 0,
    OpenCashDrawer BOOLEAN NOT NULL DEFAULT 0,
    CashDrawerCommand TEXT,
    HeaderAlignment INTEGER NOT NULL DEFAULT 0,
    FooterAlignment INTEGER NOT NULL DEFAULT 0,
    IsFormattingEnabled BOOLEAN NOT NULL DEFAULT 0,
    PrinterType INTEGER NOT NULL DEFAULT 0,
    NumberOfCopies INTEGER NOT NULL DEFAULT 1,
    CodePage INTEGER NOT NULL DEFAULT 0,
    CharacterSet INTEGER NOT NULL DEFAULT 0,
    LeftMargin REAL NOT NULL DEFAULT 0,
    TopMargin REAL NOT NULL DEFAULT 0,
    RightMargin REAL NOT NULL DEFAULT 0,
    BottomMargin REAL NOT NULL DEFAULT 0,
    PrintBarcode BOOLEAN NOT NULL DEFAULT 0,
    FontName TEXT,
    FontSizePercent REAL NOT NULL DEFAULT 100
);
