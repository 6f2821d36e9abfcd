/*
 * Plugin supplying a sequence of reports along with a separate sequence of translation label
 * strings.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Core
{
    public interface IReportProvider : IPlugin
    {
        IEnumerable<Report> GetReports();
        IEnumerable<string> GetTranslationLabels();
    }
}
