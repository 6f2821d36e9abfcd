-- Brinevex.Pos.Loyalty (Local): promotions and their items; an item's Uid is a product or,
-- with DiscountType 1, a product group (0: all products).
CREATE TABLE Promotion (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    StartDate DATETIME,
    StartTime DATETIME NOT NULL,
    EndDate DATETIME,
    EndTime DATETIME NOT NULL,
    DaysOfWeek INTEGER NOT NULL DEFAULT 127,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE PromotionItem (
    PromotionId INTEGER NOT NULL REFERENCES Promotion (Id) ON DELETE CASCADE,
    Uid INTEGER NOT NULL DEFAULT 0,
    DiscountType INTEGER NOT NULL DEFAULT 0,
    PriceType INTEGER NOT NULL DEFAULT 0,
    Value NUMERIC NOT NULL DEFAULT 0,
    IsConditional BOOLEAN NOT NULL DEFAULT 0,
    Quantity NUMERIC NOT NULL DEFAULT 0,
    ConditionType INTEGER NOT NULL DEFAULT 0,
    QuantityLimit NUMERIC NOT NULL DEFAULT 0
);
