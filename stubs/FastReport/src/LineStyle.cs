// Stand-in for FastReport's LineStyle: how a border line is drawn.
namespace FastReport
{
    public enum LineStyle
    {
        Solid,
        Dash
    }
}
