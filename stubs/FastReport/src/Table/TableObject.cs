// Stand-in for FastReport's TableObject: a table field of a report with its columns.
using System.Collections.Generic;

namespace FastReport.Table
{
    public class TableObject : ReportComponentBase
    {
        public List<TableColumn> Columns { get; } = new List<TableColumn>();
    }
}
