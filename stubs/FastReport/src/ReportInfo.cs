// Stand-in for FastReport's ReportInfo: the report's descriptive data, such as its name.
namespace FastReport
{
    public class ReportInfo
    {
        public string Name { get; set; }
    }
}
