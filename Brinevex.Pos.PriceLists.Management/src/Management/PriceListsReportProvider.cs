/*
 * Report provider that currently offers no reports but still supplies three translation labels for
 * the price list report texts. Initialize does nothing, so the provider needs no setup before use.
 */
using Brinevex.Common;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.PriceLists.Management
{
    [MinVersion(VersionConstants.MIN_VERSION)]
    public class PriceListsReportProvider : IReportProvider
    {
        private static readonly List<string> TRANSLATION_LABELS = new List<string>
        {
            "PriceLists.Reports.PriceList",
            "PriceLists.Reports.PriceList.Name",
            "PriceLists.Reports.Markup"
        };

        public IEnumerable<Report> GetReports()
        {
            // A bare yield break makes every call return an empty sequence.
            yield break;
        }

        public IEnumerable<string> GetTranslationLabels()
        {
            // Every call returns the same static list instance.
            return TRANSLATION_LABELS;
        }

        public void Initialize()
        {
            
        }
    }
}
