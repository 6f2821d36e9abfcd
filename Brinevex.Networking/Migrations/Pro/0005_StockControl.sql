-- Brinevex.Pos.StockControl (Networking): reorder and low stock rules per product.
CREATE TABLE StockControl (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ProductId INT NOT NULL,
    CustomerId INT,
    ReorderPoint DECIMAL(18,4),
    PreferredQuantity DECIMAL(18,4),
    IsLowStockWarningEnabled BIT NOT NULL DEFAULT 0,
    LowStockWarningQuantity DECIMAL(18,4)
);
