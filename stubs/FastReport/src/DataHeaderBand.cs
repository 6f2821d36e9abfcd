// Stand-in for FastReport's DataHeaderBand: a band printed before a data band's rows.
namespace FastReport
{
    public class DataHeaderBand : BandBase
    {
    }
}
