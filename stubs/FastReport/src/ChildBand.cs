// Stand-in for FastReport's ChildBand: a band printed right after its parent band.
namespace FastReport
{
    public class ChildBand : BandBase
    {
    }
}
