/*
 * Turns one SQLite row into PosPrinterSettings by fixed column position, 0 through 23, so the
 * query's select list must keep exactly this order.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Data.SQLite;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class PosPrinterRowMapper : IRowMapper<PosPrinterSettings>
    {
        public PosPrinterSettings Map(SQLiteDataReader record)
        {
            // Integer columns 10, 11, 13, 15 and 16 are cast straight to enums, and a C# cast does
            // not check the value, so an unknown stored number gives an enum value with no named
            // member rather than an error. Margins and font size are read as floats. Header,
            // Footer, CashDrawerCommand and FontName are read through GetNullableString, while
            // PrinterName uses GetString and is expected to be present.
            return new PosPrinterSettings()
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
                HeaderAlignment = (Brinevex.Pos.Core.PrintLineAlignment)record.GetInt32(10),
                FooterAlignment = (Brinevex.Pos.Core.PrintLineAlignment)record.GetInt32(11),
                IsFormattingEnabled = record.GetBoolean(12),
                PrinterType = (PosPrinterType)record.GetInt32(13),
                NumberOfCopies = record.GetInt32(14),
                CodePage = (Pos.Core.CodePage)record.GetInt32(15),
                CharacterSet = (Pos.Core.InternationalCharacterSet)record.GetInt32(16),
                LeftMargin = record.GetFloat(17),
                TopMargin = record.GetFloat(18),
                RightMargin = record.GetFloat(19),
                BottomMargin = record.GetFloat(20),
                PrintBarcode = record.GetBoolean(21),
                FontName = record.GetNullableString(22),
                FontSizePercent = record.GetFloat(23),
            };
        }
    }
}
