// Stand-in for FastReport's VertAlign: the vertical alignment of text.
namespace FastReport
{
    public enum VertAlign
    {
        Top,
        Center
    }
}
