// Stand-in for FastReport's report engine: tells which pass of preparing a report is running.
namespace FastReport
{
    public class ReportEngine
    {
        public bool FinalPass { get; internal set; }
    }
}
