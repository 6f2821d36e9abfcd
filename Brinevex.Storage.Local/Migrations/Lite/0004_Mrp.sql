-- Brinevex.Pos.Mrp (Lite): the maximum retail price of a product.
ALTER TABLE Product ADD COLUMN MaximumRetailPrice NUMERIC NOT NULL DEFAULT 0;
