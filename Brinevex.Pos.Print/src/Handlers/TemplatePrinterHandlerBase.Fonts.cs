using FastReport;
using System.Drawing;
using System.Linq;

namespace Brinevex.Pos.Print.Handlers
{
    public abstract partial class TemplatePrinterHandlerBase
    {
        /// <summary>
        /// Scales the font of each text object of the band by the percentage and, when a name is
        /// given, switches it to that font; nested bands are left to the caller.
        /// </summary>
        private static void SetFontSize(BandBase band, string fontName, float fontSizePercent)
        {
            foreach (var textObject in band.ChildObjects.OfType<TextObject>())
            {
                var font = textObject.Font;

                textObject.Font = new Font(string.IsNullOrEmpty(fontName) ? font.FontFamily.Name : fontName, font.Size * fontSizePercent / 100f, font.Style);
            }
        }
    }
}
