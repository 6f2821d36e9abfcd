// Stand-in for FastReport's DataBand: a band printed once per data row.
namespace FastReport
{
    public class DataBand : BandBase
    {
        public BandColumns Columns { get; } = new BandColumns();

        /// <summary>
        /// The data source whose rows the band prints.
        /// </summary>
        public Data.TableDataSource DataSource { get; set; }
    }
}
