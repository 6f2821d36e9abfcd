/*
 * Reads and writes receipt printer configuration in SQLite in two linked tables: a selection row,
 * found by its Key string, that names a printer and an enabled flag, and a settings row tied to it
 * through PosPrinterSelectionId. The selection methods work on the selection row alone, while
 * Insert, Update and GetPrinterSettings work on the settings row. Insert reads selection.Id, which
 * InsertSelection fills in from the new row, so a new selection must be inserted before its
 * settings. All SQL uses named ":Name" parameters, so the order in which the argument arrays list
 * them does not matter.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
    public class PrinterRepository : Repository
    {
        /// <summary>
        /// Finds the selection row for one key; the key is the only lookup column for selections.
        /// </summary>
        private static readonly string SELECT_PRINTER_SELECTION = "SELECT Id, Key, PrinterName, IsEnabled FROM PosPrinterSelection WHERE Key=:Key";
        private static readonly string INSERT_PRINTER_SELECTION = "INSERT INTO PosPrinterSelection (Key, PrinterName, IsEnabled) VALUES (:Key, :PrinterName, :IsEnabled)";
        /// <summary>
        /// Rewrites every column, Key included, of the row picked by Id, so callers pass the full
        /// current state of the selection.
        /// </summary>
        private static readonly string UPDATE_PRINTER_SELECTION = "UPDATE PosPrinterSelection SET Key=:Key, PrinterName=:PrinterName, IsEnabled=:IsEnabled WHERE Id=:Id";
        private static readonly string DELETE_PRINTER_SELECTION = "DELETE FROM PosPrinterSelection WHERE Id=:Id";

        /// <summary>
        /// The printer name is not read from the settings table: the join takes it from the owning
        /// selection row. A settings row whose selection is gone does not match the INNER JOIN and
        /// is not returned.
        /// </summary>
        private static readonly string SELECT_PRINTER_SETTINGS_BY_SELECTION_ID = @"SELECT PPSS.Id, 
                                                                                          S.PrinterName, 
                                                                                          PPSS.PaperWidth, 
                                                                                          PPSS.Header, 
                                                                                          PPSS.Footer, 
                                                                                          PPSS.FeedLines, 
                                                                                          PPSS.CutPaper, 
                                                                                          PPSS.PrintBitmap, 
                                                                                          PPSS.OpenCashDrawer, 
                                                                                          PPSS.CashDrawerCommand, 
                                                                                          PPSS.HeaderAlignment, 
                                                                                          PPSS.FooterAlignment, 
                                                                                          PPSS.IsFormattingEnabled, 
                                                                                          PPSS.PrinterType, 
                                                                                          PPSS.NumberOfCopies, 
                                                                                          PPSS.CodePage, 
                                                                                          PPSS.CharacterSet, 
                                                                                          PPSS.LeftMargin,
                                                                                          PPSS.TopMargin,
                                                                                          PPSS.RightMargin,
                                                                                          PPSS.BottomMargin,
                                                                                          PPSS.PrintBarcode,
                                                                                          PPSS.FontName,
                                                                                          PPSS.FontSizePercent
                                                                                        FROM 
                                                                                          PosPrinterSelectionSettings PPSS INNER JOIN PosPrinterSelection S ON S.Id = PPSS.PosPrinterSelectionId
                                                                                        WHERE 
                                                                                          PosPrinterSelectionId = :Id";

        /// <summary>
        /// PosPrinterSelectionId is not part of GetPrinterSettingsArgs; Insert appends it.
        /// </summary>
        private static readonly string INSERT_PRINTER_SETTINGS = "INSERT INTO PosPrinterSelectionSettings (PosPrinterSelectionId, PaperWidth, Header, Footer, FeedLines, CutPaper, PrintBitmap, OpenCashDrawer, CashDrawerCommand, HeaderAlignment, FooterAlignment, IsFormattingEnabled, PrinterType, NumberOfCopies, CodePage, CharacterSet, LeftMargin, TopMargin, RightMargin, BottomMargin, PrintBarcode, FontName, FontSizePercent) VALUES (:PosPrinterSelectionId, :PaperWidth, :Header, :Footer, :FeedLines, :CutPaper, :PrintBitmap, :OpenCashDrawer, :CashDrawerCommand, :HeaderAlignment, :FooterAlignment, :IsFormattingEnabled, :PrinterType, :NumberOfCopies, :CodePage, :CharacterSet, :LeftMargin, :TopMargin, :RightMargin, :BottomMargin, :PrintBarcode, :FontName, :FontSizePercent)";
        /// <summary>
        /// Targets the settings row by its own Id, not by selection id, and leaves
        /// PosPrinterSelectionId unchanged.
        /// </summary>
        private static readonly string UPDATE_PRINTER_SETTINGS = "UPDATE PosPrinterSelectionSettings SET PaperWidth=:PaperWidth, Header=:Header, Footer=:Footer, FeedLines=:FeedLines, CutPaper=:CutPaper, PrintBitmap=:PrintBitmap, OpenCashDrawer=:OpenCashDrawer, CashDrawerCommand=:CashDrawerCommand, HeaderAlignment=:HeaderAlignment, FooterAlignment=:FooterAlignment, IsFormattingEnabled=:IsFormattingEnabled, PrinterType=:PrinterType, NumberOfCopies=:NumberOfCopies, CodePage=:CodePage, CharacterSet=:CharacterSet, LeftMargin=:LeftMargin, TopMargin=:TopMargin, RightMargin=:RightMargin, BottomMargin=:BottomMargin, PrintBarcode=:PrintBarcode, FontName=:FontName, FontSizePercent=:FontSizePercent WHERE Id=:Id";

        /// <summary>
        /// Mappers hold no per-call state here, so one shared static instance of each serves every
        /// query.
        /// </summary>
        private static readonly PrinterSelectionRowMapper printerSelectionRowMapper = new PrinterSelectionRowMapper();
        private static readonly PosPrinterRowMapper posPrinterRowMapper = new PosPrinterRowMapper();

        /// <summary>
        /// Builds the named parameters shared by the settings insert and update; the PrinterName
        /// entry is not named in either statement.
        /// </summary>
        private static IEnumerable<SQLiteQueryParameter> GetPrinterSettingsArgs(PosPrinterSettings printer)
        {
            // Enum values are cast to int so the columns store their numeric values rather than
            // names.
            return new SQLiteQueryParameter[]
            {
                new SQLiteQueryParameter("PrinterName", printer.PrinterName),
                new SQLiteQueryParameter("Footer", printer.Footer),
                new SQLiteQueryParameter("Header", printer.Header),
                new SQLiteQueryParameter("PaperWidth", printer.PaperWidth),
                new SQLiteQueryParameter("FeedLines", printer.FeedLines),
                new SQLiteQueryParameter("CutPaper", printer.CutPaper),
                new SQLiteQueryParameter("PrintBitmap", printer.PrintBitmap),
                new SQLiteQueryParameter("OpenCashDrawer", printer.OpenCashDrawer),
                new SQLiteQueryParameter("CashDrawerCommand", printer.CashDrawerCommand),
                new SQLiteQueryParameter("HeaderAlignment", (int)printer.HeaderAlignment),
                new SQLiteQueryParameter("FooterAlignment", (int)printer.FooterAlignment),
                new SQLiteQueryParameter("IsFormattingEnabled", printer.IsFormattingEnabled),
                new SQLiteQueryParameter("PrinterType", (int)printer.PrinterType),
                new SQLiteQueryParameter("NumberOfCopies", printer.NumberOfCopies),
                new SQLiteQueryParameter("CodePage", (int)printer.CodePage),
                new SQLiteQueryParameter("CharacterSet", (int)printer.CharacterSet),
                new SQLiteQueryParameter("LeftMargin", printer.LeftMargin),
                new SQLiteQueryParameter("RightMargin", printer.RightMargin),
                new SQLiteQueryParameter("TopMargin", printer.TopMargin),
                new SQLiteQueryParameter("BottomMargin", printer.BottomMargin),
                new SQLiteQueryParameter("PrintBarcode", printer.PrintBarcode),
                new SQLiteQueryParameter("FontName", printer.FontName),
                new SQLiteQueryParameter("FontSizePercent", printer.FontSizePercent)
            };
        }

        /// <summary>
        /// Adds a settings row for a selection that already has its database Id. For example, after
        /// InsertSelection sets selection.Id to 7, the new row gets PosPrinterSelectionId 7.
        /// </summary>
        public void Insert(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            // ToList copies the shared array into a list so one more parameter can be appended.
            var args = GetPrinterSettingsArgs(printer).ToList();
            args.Add(new SQLiteQueryParameter("PosPrinterSelectionId", selection.Id));

            Execute(INSERT_PRINTER_SETTINGS, args);
        }
        /// <summary>
        /// Saves changed settings into the existing row whose Id is printer.Id; the selection
        /// argument is not used in building the query.
        /// </summary>
        public void Update(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            var args = GetPrinterSettingsArgs(printer).ToList();
            // The key is the settings row Id, so printer must come from GetPrinterSettings or
            // carry an Id set by the caller.
            args.Add(new SQLiteQueryParameter("Id", printer.Id));

            Execute(UPDATE_PRINTER_SETTINGS, args);
        }

        /// <summary>
        /// Returns the mapped selection for the key, through Get with the selection row mapper.
        /// </summary>
        public PosPrinterSelection GetPrinterSelection(string key)
        {
            return Get<PosPrinterSelection>(SELECT_PRINTER_SELECTION, SQLiteQueryParameter.Single("Key", key), printerSelectionRowMapper);
        }
        /// <summary>
        /// Writes all three columns back to the row with selection.Id, so the selection must
        /// already have been inserted.
        /// </summary>
        public void UpdateSelection(PosPrinterSelection selection)
        {
            Execute(
                UPDATE_PRINTER_SELECTION,
                new SQLiteQueryParameter[]
                {
                        new SQLiteQueryParameter("Key", selection.Key),
                        new SQLiteQueryParameter("PrinterName", selection.PrinterName),
                        new SQLiteQueryParameter("IsEnabled", selection.IsEnabled),
                        new SQLiteQueryParameter("Id", selection.Id)
                });
        }
        /// <summary>
        /// Inserts a selection row without an Id and then stores the generated row id on the passed
        /// object.
        /// </summary>
        public void InsertSelection(PosPrinterSelection selection)
        {
            Execute(
                INSERT_PRINTER_SELECTION,
                new SQLiteQueryParameter[]
                {
                        new SQLiteQueryParameter("Key", selection.Key),
                        new SQLiteQueryParameter("PrinterName", selection.PrinterName),
                        new SQLiteQueryParameter("IsEnabled", selection.IsEnabled)
                }, out long id);

            // Setting the Id here is what lets Insert link settings to this selection and lets
            // UpdateSelection and DeleteStation find its row later.
            selection.Id = id;
        }
        /// <summary>
        /// Takes the selection id, not a settings id, and returns the settings joined with that
        /// selection's printer name.
        /// </summary>
        public PosPrinterSettings GetPrinterSettings(object posPrinterSelectionId)
        {
            return Get<PosPrinterSettings>(SELECT_PRINTER_SETTINGS_BY_SELECTION_ID, SQLiteQueryParameter.Single("Id", posPrinterSelectionId), posPrinterRowMapper);
        }

        /// <summary>
        /// Deletes the selection row with the given Id; the settings table is not touched by this
        /// statement.
        /// </summary>
        public void DeleteStation(object id)
        {
            Execute(DELETE_PRINTER_SELECTION, SQLiteQueryParameter.Single("Id", id));
        }
    }
}
