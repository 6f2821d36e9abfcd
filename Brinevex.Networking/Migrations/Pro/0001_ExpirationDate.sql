-- Brinevex.Pos.ExpirationDate (Pro): one expiration date per document item.
CREATE TABLE DocumentItemExpirationDate (
    DocumentItemId INT PRIMARY KEY REFERENCES DocumentItem (Id) ON DELETE CASCADE,
    ExpirationDate DATETIME NOT NULL
);
