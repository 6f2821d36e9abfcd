// Stand-in for FastReport's TextObject: a text field of a report with its font and layout.
using FastReport.Format;
using System.Drawing;
using System.Windows.Forms;

namespace FastReport
{
    public class TextObject : ReportComponentBase
    {
        private Font font;

        // Kept boxed, so that a text object loads where Windows Forms does not (the tests).
        private object padding;

        public string Text { get; set; }

        public Color TextColor { get; set; } = Color.Black;

        public Color FillColor { get; set; } = Color.Transparent;

        /// <summary>
        /// Arial 10 until set; made on first read, as a font cannot be made off Windows.
        /// </summary>
        public Font Font { get => font ??= new Font("Arial", 10); set => font = value; }

        public bool AutoWidth { get; set; }

        public HorzAlign HorzAlign { get; set; }

        public VertAlign VertAlign { get; set; }

        public bool RightToLeft { get; set; }

        public Padding Padding { get => padding as Padding? ?? default; set => padding = value; }

        public bool AllowExpressions { get; set; }

        public FormatBase Format { get; set; }
    }
}
