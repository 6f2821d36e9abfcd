// Stand-in for FastReport's DataBand: a band printed once per data row.
namespace FastReport
{
    public class DataBand : BandBase
    {
        public BandColumns Columns { get; } = new BandColumns();
    }
}
