// Stand-in for FastReport's FormatBase: how a text object formats its value.
namespace FastReport.Format
{
    public abstract class FormatBase
    {
    }
}
