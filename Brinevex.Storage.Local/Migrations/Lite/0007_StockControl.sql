-- Brinevex.Pos.StockControl (Local): reorder and low stock rules per product.
CREATE TABLE StockControl (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductId INTEGER NOT NULL,
    CustomerId INTEGER,
    ReorderPoint NUMERIC,
    PreferredQuantity NUMERIC,
    IsLowStockWarningEnabled BOOLEAN NOT NULL DEFAULT 0,
    LowStockWarningQuantity NUMERIC
);
