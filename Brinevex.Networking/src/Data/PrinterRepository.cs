/*
 * Stores and reads per-register printer selections and the print settings attached to each
 * selection, through parameterised SQL on the PosPrinterSelection and PosPrinterSelectionSettings
 * tables. A selection is looked up by key and cash register, and its Id then keys the settings
 * row. So InsertSelection has to run before Insert, because Insert reads selection.Id. Both insert
 * methods write the new identity back into the object they were given, so later Update calls can
 * find the row. One helper builds the settings parameters, and each caller adds the Id that its
 * statement needs.
 */
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;


namespace Brinevex.Networking.Data
{
    public class PrinterRepository : Repository
    {
        /// <summary>
        /// Filters on both key and cash register, so the same key can name a different printer on
        /// each register.
        /// </summary>
        private static readonly string SELECT_PRINTER_SELECTION = "SELECT Id, [Key], PrinterName, IsEnabled FROM PosPrinterSelection WHERE [Key]=@Key AND CashRegisterId=@CashRegisterId";
        /// <summary>
        /// OUTPUT INSERTED.[Id] returns the generated identity as the statement's single result,
        /// which InsertSelection reads with Get&lt;int&gt;.
        /// </summary>
        private static readonly string INSERT_PRINTER_SELECTION = "INSERT INTO PosPrinterSelection ([Key], CashRegisterId, PrinterName, IsEnabled) OUTPUT INSERTED.[Id] VALUES (@Key, @CashRegisterId, @PrinterName, @IsEnabled)";
        /// <summary>
        /// CashRegisterId is not in the SET list, so an update never moves a selection to another
        /// register.
        /// </summary>
        private static readonly string UPDATE_PRINTER_SELECTION = "UPDATE PosPrinterSelection SET [Key]=@Key, PrinterName=@PrinterName, IsEnabled=@IsEnabled WHERE Id=@Id";
        /// <summary>
        /// Removes only the selection row by its Id; this statement does not itself touch
        /// PosPrinterSelectionSettings.
        /// </summary>
        private static readonly string DELETE_PRINTER_SELECTION = "DELETE FROM PosPrinterSelection WHERE Id=@Id";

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
                                                                                          PosPrinterSelectionId = @Id";

        /// <summary>
        /// The column list matches the parameter names built by GetPrinterSettingsArgs, plus
        /// PosPrinterSelectionId, which Insert adds separately. OUTPUT returns the new settings row
        /// Id.
        /// </summary>
        private static readonly string INSERT_PRINTER_SETTINGS = "INSERT INTO PosPrinterSelectionSettings (PosPrinterSelectionId, PaperWidth, Header, Footer, FeedLines, CutPaper, PrintBitmap, OpenCashDrawer, CashDrawerCommand, HeaderAlignment, FooterAlignment, IsFormattingEnabled, PrinterType, NumberOfCopies, CodePage, CharacterSet, LeftMargin, TopMargin, RightMargin, BottomMargin, PrintBarcode, FontName, FontSizePercent) OUTPUT INSERTED.[Id] VALUES (@PosPrinterSelectionId, @PaperWidth, @Header, @Footer, @FeedLines, @CutPaper, @PrintBitmap, @OpenCashDrawer, @CashDrawerCommand, @HeaderAlignment, @FooterAlignment, @IsFormattingEnabled, @PrinterType, @NumberOfCopies, @CodePage, @CharacterSet, @LeftMargin, @TopMargin, @RightMargin, @BottomMargin, @PrintBarcode, @FontName, @FontSizePercent)";
        /// <summary>
        /// Locates the row by the settings row's own Id and leaves PosPrinterSelectionId as it was.
        /// </summary>
        private static readonly string UPDATE_PRINTER_SETTINGS = "UPDATE PosPrinterSelectionSettings SET PaperWidth=@PaperWidth, Header=@Header, Footer=@Footer, FeedLines=@FeedLines, CutPaper=@CutPaper, PrintBitmap=@PrintBitmap, OpenCashDrawer=@OpenCashDrawer, CashDrawerCommand=@CashDrawerCommand, HeaderAlignment=@HeaderAlignment, FooterAlignment=@FooterAlignment, IsFormattingEnabled=@IsFormattingEnabled, PrinterType=@PrinterType, NumberOfCopies=@NumberOfCopies, CodePage=@CodePage, CharacterSet=@CharacterSet, LeftMargin=@LeftMargin, TopMargin=@TopMargin, RightMargin=@RightMargin, BottomMargin=@BottomMargin, PrintBarcode=@PrintBarcode, FontName=@FontName, FontSizePercent=@FontSizePercent WHERE Id=@Id";

        /// <summary>
        /// Static, so a single mapper instance serves every repository instance and every query
        /// that uses it.
        /// </summary>
        private static readonly PrinterSelectionRowMapper printerSelectionRowMapper = new PrinterSelectionRowMapper();
        private static readonly PosPrinterRowMapper posPrinterRowMapper = new PosPrinterRowMapper();

        /// <summary>
        /// Builds one parameter per settings value, named after the SQL placeholders. The enum
        /// values are cast to int, so the database stores their numeric value, and the row mapper
        /// has to map those numbers back. The caller still has to add PosPrinterSelectionId for an
        /// insert or Id for an update.
        /// </summary>
        private static IEnumerable<QueryParameter> GetPrinterSettingsArgs(PosPrinterSettings printer)
        {
            return new[]
                {
                   new QueryParameter("PrinterName", printer.PrinterName),
                   new QueryParameter("Footer", printer.Footer),
                   new QueryParameter("Header", printer.Header),
                   new QueryParameter("PaperWidth", printer.PaperWidth),
                   new QueryParameter("FeedLines", printer.FeedLines),
                   new QueryParameter("CutPaper", printer.CutPaper),
                   new QueryParameter("PrintBitmap", printer.PrintBitmap),
                   new QueryParameter("OpenCashDrawer", printer.OpenCashDrawer),
                   new QueryParameter("CashDrawerCommand", printer.CashDrawerCommand),
                   new QueryParameter("HeaderAlignment", (int)printer.HeaderAlignment),
                   new QueryParameter("FooterAlignment", (int)printer.FooterAlignment),
                   new QueryParameter("IsFormattingEnabled", printer.IsFormattingEnabled),
                   new QueryParameter("PrinterType", (int)printer.PrinterType),
                   new QueryParameter("NumberOfCopies", printer.NumberOfCopies),
                   new QueryParameter("CodePage", (int)printer.CodePage),
                   new QueryParameter("CharacterSet", (int)printer.CharacterSet),
                   new QueryParameter("LeftMargin", printer.LeftMargin),
                   new QueryParameter("RightMargin", printer.RightMargin),
                   new QueryParameter("TopMargin", printer.TopMargin),
                   new QueryParameter("BottomMargin", printer.BottomMargin),
                   new QueryParameter("PrintBarcode", printer.PrintBarcode),
                   new QueryParameter("FontName", printer.FontName),
                   new QueryParameter("FontSizePercent", printer.FontSizePercent)
                };
        }

        /// <summary>
        /// Precondition: selection.Id already holds a stored selection's Id, for example one set by
        /// InsertSelection. On success, printer.Id is overwritten with the new settings row Id.
        /// </summary>
        public void Insert(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            // ToList gives a mutable copy, so the extra key parameter can be appended to the array
            // the helper returns.
            List<QueryParameter> args = GetPrinterSettingsArgs(printer).ToList();

            args.Add(new QueryParameter("PosPrinterSelectionId", selection.Id));

            printer.Id = Get<int>(INSERT_PRINTER_SETTINGS, args);
        }

        /// <summary>
        /// The row is found only by printer.Id, which must come from an earlier Insert or from
        /// GetPrinterSettings. An Id that matches no row updates nothing.
        /// </summary>
        public void Update(PosPrinterSelection selection, PosPrinterSettings printer)
        {
            List<QueryParameter> args = GetPrinterSettingsArgs(printer).ToList();

            args.Add(new QueryParameter("Id", printer.Id));

            Execute(UPDATE_PRINTER_SETTINGS, args);
        }

        /// <summary>
        /// Returns the single selection mapped by printerSelectionRowMapper for this key and
        /// register. The cashRegisterId is passed through untyped as the parameter value.
        /// </summary>
        public PosPrinterSelection GetPrinterSelection(string key, object cashRegisterId)
        {
            return Get(SELECT_PRINTER_SELECTION, new[]
                    {
                        new QueryParameter("Key", key),
                        new QueryParameter("CashRegisterId", cashRegisterId)
                    }, printerSelectionRowMapper);
        }

        /// <summary>
        /// Rewrites key, printer name and enabled flag on the row whose Id is selection.Id.
        /// </summary>
        public void UpdateSelection(PosPrinterSelection selection)
        {
            Execute(UPDATE_PRINTER_SELECTION, new[]
                        {
                            new QueryParameter("Key", selection.Key),
                            new QueryParameter("PrinterName", selection.PrinterName),
                            new QueryParameter("IsEnabled", selection.IsEnabled),
                            new QueryParameter("Id", selection.Id)
                        });
        }

        /// <summary>
        /// Binds the selection to cashRegisterId and stores the generated identity in selection.Id,
        /// which Insert then needs to attach settings.
        /// </summary>
        public void InsertSelection(PosPrinterSelection selection, object cashRegisterId)
        {
            selection.Id = Get<int>(INSERT_PRINTER_SELECTION, new[]
                        {
                            new QueryParameter("Key", selection.Key),
                            new QueryParameter("PrinterName", selection.PrinterName),
                            new QueryParameter("IsEnabled", selection.IsEnabled),
                            new QueryParameter("CashRegisterId", cashRegisterId)
                        });
        }

        /// <summary>
        /// Deletes by primary key.
        /// </summary>
        public void DeleteSelection(object id)
        {
            Execute(DELETE_PRINTER_SELECTION, QueryParameter.Single("Id", id));
        }

        /// <summary>
        /// Takes a selection Id, not a settings Id, and returns the settings joined with that
        /// selection's printer name.
        /// </summary>
        public PosPrinterSettings GetPrinterSettings(object posPrinterSelectionId)
        {
            return Get(SELECT_PRINTER_SETTINGS_BY_SELECTION_ID, QueryParameter.Single("Id", posPrinterSelectionId), posPrinterRowMapper);
        }
    }
}
