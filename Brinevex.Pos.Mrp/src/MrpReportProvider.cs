/*
 * Registers no reports and contributes only the invoice MRP translation label key; its Initialize
 * does nothing.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Mrp.Persistence;
using System.Collections.Generic;

namespace Brinevex.Pos.Mrp
{
    [MinVersionAttribute(Constants.MIN_VERSION)]
    public class MrpReportProvider : IReportProvider
    {
        public IEnumerable<Report> GetReports()
        {
            yield break;
        }

        public IEnumerable<string> GetTranslationLabels()
        {
            yield return "Documents.Invoice.Mrp";
        }

        public void Initialize()
        {
        }
    }
}
