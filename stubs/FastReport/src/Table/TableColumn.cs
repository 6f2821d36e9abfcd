// Stand-in for FastReport's TableColumn: one column of a table object.
namespace FastReport.Table
{
    public class TableColumn : ComponentBase
    {
    }
}
