-- Brinevex.Pos.Mrp (Pro): the maximum retail price of a product.
ALTER TABLE Product ADD MaximumRetailPrice DECIMAL(18,4) NOT NULL DEFAULT 0;
