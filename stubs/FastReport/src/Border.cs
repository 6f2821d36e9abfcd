// Stand-in for FastReport's Border: which sides of an object have a line, and how it looks.
namespace FastReport
{
    public class Border
    {
        public BorderLines Lines { get; set; }

        public LineStyle Style { get; set; }

        public BorderLine BottomLine { get; } = new BorderLine();
    }
}
