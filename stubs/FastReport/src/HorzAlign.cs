// Stand-in for FastReport's HorzAlign: the horizontal alignment of text.
namespace FastReport
{
    public enum HorzAlign
    {
        Left,
        Center,
        Right
    }
}
