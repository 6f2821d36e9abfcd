// Stand-in for FastReport's DataBand: a band printed once per data row.
namespace FastReport
{
    public class DataBand : BandBase
    {
        private Data.TableDataSource dataSource;

        public BandColumns Columns { get; } = new BandColumns();

        /// <summary>
        /// The data source whose rows the band prints: the one set, or else the report's registered
        /// data source of the name that the template gives.
        /// </summary>
        public Data.TableDataSource DataSource
        {
            get => dataSource ?? Report?.Dictionary.FindObject(DataSourceName) as Data.TableDataSource;
            set => dataSource = value;
        }

        internal string DataSourceName { get; set; }
    }
}
