// Stand-in for FastReport's BorderLine: the look of one side of a border.
using System.Drawing;

namespace FastReport
{
    public class BorderLine
    {
        public Color Color { get; set; } = Color.Black;

        public float Width { get; set; } = 1;

        public LineStyle Style { get; set; }
    }
}
