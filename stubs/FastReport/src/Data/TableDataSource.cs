// Stand-in for FastReport's TableDataSource: a data table registered with a report.
using System.Data;

namespace FastReport.Data
{
    public class TableDataSource : Base
    {
        public DataTable Table { get; internal set; }

        /// <summary>
        /// Nothing to refresh: the stand-in keeps no column list besides the table's own.
        /// </summary>
        public void RefreshTable()
        {
        }
    }
}
