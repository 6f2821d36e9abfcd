// Stand-in for FastReport's ReportSettings: whether a progress window shows while a report runs.
namespace FastReport
{
    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }
}
