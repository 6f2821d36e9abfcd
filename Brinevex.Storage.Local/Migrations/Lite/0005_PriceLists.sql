-- Brinevex.Pos.PriceLists (Lite): price lists, their prices per product, and a customer's list.
CREATE TABLE PriceList (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ArePromotionsAllowed BOOLEAN NOT NULL DEFAULT 1,
    IsActive BOOLEAN NOT NULL DEFAULT 0,
    DateCreated DATETIME,
    DateUpdated DATETIME
);

CREATE TABLE PriceListItem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PriceListId INTEGER NOT NULL REFERENCES PriceList (Id) ON DELETE CASCADE,
    ProductId INTEGER NOT NULL,
    Price NUMERIC,
    Markup NUMERIC
);

ALTER TABLE Customer ADD COLUMN PriceListId INTEGER;
