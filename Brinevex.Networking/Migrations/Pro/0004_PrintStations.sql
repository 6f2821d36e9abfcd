-- Brinevex.Pos.Print.Stations (Pro): print stations, the products and groups they print, and
-- their printers.
CREATE TABLE PrintStation (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(MAX) NOT NULL
);

CREATE TABLE ProductPrintStation (
    ProductId INT NOT NULL,
    PrintStationId INT NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE
);

CREATE TABLE ProductGroupPrintStation (
    ProductGroupId INT NOT NULL,
    PrintStationId INT NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE
);

CREATE TABLE PrintStationPosPrinterSelection (
    PrintStationId INT NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE,
    PosPrinterSelectionId INT NOT NULL
);
