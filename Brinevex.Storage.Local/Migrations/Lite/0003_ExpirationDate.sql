-- Brinevex.Pos.ExpirationDate (Lite): one expiration date per document item.
CREATE TABLE DocumentItemExpirationDate (
    DocumentItemId INTEGER PRIMARY KEY REFERENCES DocumentItem (Id) ON DELETE CASCADE,
    ExpirationDate DATETIME NOT NULL
);
