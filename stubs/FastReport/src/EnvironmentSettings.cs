// Stand-in for FastReport's EnvironmentSettings: report settings and the database login event;
// the stand-in connects to no database, so the event is not raised.
using System.ComponentModel;

namespace FastReport
{
    public class EnvironmentSettings : Component
    {
        public ReportSettings ReportSettings { get; } = new ReportSettings();

        public event DatabaseLoginEventHandler DatabaseLogin;
    }
}
