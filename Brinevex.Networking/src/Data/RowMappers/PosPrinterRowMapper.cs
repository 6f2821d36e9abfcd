/*
 * Builds a PosPrinterSettings from one row of a printer settings query by column position, so the
 * query must return its 24 columns, 0 to 23, in exactly this order.
 */
using Brinevex.Data;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents POS printer row mapper.
    /// </summary>
    public class PosPrinterRowMapper : IRowMapper<PosPrinterSettings>
    {
        /// <summary>
        /// Maps IDataRecord to a model.
        /// </summary>
        /// <param name="record">Record</param>
        /// <returns>Model</returns>
        public PosPrinterSettings Map(IDataRecord record)
        {
            // The alignment, printer type, code page and character set columns are stored as
            // integers and turned into enums with a plain cast. In C# that cast accepts any
            // integer, even one no enum member defines, so an unknown stored value passes through
            // here unchanged instead of failing. The four margins and the font size percent go
            // through the ToFloat helper. Header, footer, cash drawer command and font name are
            // the only nullable strings.
            return new PosPrinterSettings
            {
                Id = record.GetValue(0),
                PrinterName = record.GetString(1),
                PaperWidth = record.GetInt32(2),
                Header = record.GetNullableString(3),
                Footer = record.GetNullableString(4),
                FeedLines = record.GetInt32(5),
                CutPaper = record.GetBoolean(6),
                PrintBitmap = record.GetBoolean(7),
                OpenCashDrawer = record.GetBoolean(8),
                CashDrawerCommand = record.GetNullableString(9),
                HeaderAlignment = (PrintLineAlignment)record.GetInt32(10),
                FooterAlignment = (PrintLineAlignment)record.GetInt32(11),
                IsFormattingEnabled = record.GetBoolean(12),
                PrinterType = (PosPrinterType)record.GetInt32(13),
                NumberOfCopies = record.GetInt32(14),
                CodePage = (CodePage)record.GetInt32(15),
                CharacterSet = (InternationalCharacterSet)record.GetInt32(16),
                LeftMargin = record.ToFloat(17),
                TopMargin = record.ToFloat(18),
                RightMargin = record.ToFloat(19),
                BottomMargin = record.ToFloat(20),
                PrintBarcode = record.GetBoolean(21),
                FontName = record.GetNullableString(22),
                FontSizePercent = record.ToFloat(23)
            };
        }
    }
}
