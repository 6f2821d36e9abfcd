/*
 * Fetches closing-day shift reports from the document facade and, when there are any, prints them
 * all in one call before moving the workflow on.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Print.Tasks
{
    public class PrintClosingDayReports : PrintTask
    {
        public override void Execute()
        {
            IEnumerable<ShiftReport> documents = Core.Singleton<Facade.DocumentFacade>.Instance.GetUserClosingDayReports();

            if (documents != null && documents.Any()) PrintService.PrintClosingDayReport(documents);

            ChooseTransition();
        }
    }
}
