// Stand-in for FastReport's ExportBase: an export filter for prepared reports.
namespace FastReport.Export
{
    public abstract class ExportBase
    {
    }
}
