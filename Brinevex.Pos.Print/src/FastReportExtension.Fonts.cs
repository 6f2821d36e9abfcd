using Brinevex.Pos.Core;
using FastReport;
using System.Drawing;
using System.Linq;

namespace Brinevex.Pos.Print
{
    public static partial class FastReportExtension
    {
        /// <summary>
        /// Sets the configured font on each text object of the band, keeping size and style.
        /// </summary>
        private static void ChangeFontFor(BandBase band)
        {
            foreach (var textObject in band.ChildObjects.OfType<TextObject>())
            {
                textObject.Font = new Font(Configuration<Config>.Instance.Font, textObject.Font.Size, textObject.Font.Style);
            }
        }
    }
}
