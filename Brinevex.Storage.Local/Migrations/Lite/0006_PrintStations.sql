-- Brinevex.Pos.Print.Stations (Lite): print stations, the products and groups they print, and
-- their printers.
CREATE TABLE PrintStation (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL
);

CREATE TABLE ProductPrintStation (
    ProductId INTEGER NOT NULL,
    PrintStationId INTEGER NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE
);

CREATE TABLE ProductGroupPrintStation (
    ProductGroupId INTEGER NOT NULL,
    PrintStationId INTEGER NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE
);

CREATE TABLE PrintStationPosPrinterSelection (
    PrintStationId INTEGER NOT NULL REFERENCES PrintStation (Id) ON DELETE CASCADE,
    PosPrinterSelectionId INTEGER NOT NULL
);
