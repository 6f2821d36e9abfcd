-- Brinevex.Pos.PriceLists (Pro): price lists, their prices per product, a customer's list and
-- the list of a cash register.
CREATE TABLE PriceList (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(MAX) NOT NULL,
    ArePromotionsAllowed BIT NOT NULL DEFAULT 1,
    DateCreated DATETIME,
    DateUpdated DATETIME
);

CREATE TABLE PriceListItem (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    PriceListId INT NOT NULL REFERENCES PriceList (Id) ON DELETE CASCADE,
    ProductId INT NOT NULL,
    Price DECIMAL(18,4),
    Markup DECIMAL(18,4)
);

ALTER TABLE Customer ADD PriceListId INT;

ALTER TABLE CashRegister ADD PriceListId INT;
