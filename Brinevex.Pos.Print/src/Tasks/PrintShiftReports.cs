/*
 * Prints each report in the ShiftReports variable as a separate print call, skipping a null or
 * empty list, then always moves the workflow on.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Print.Tasks
{
    public class PrintShiftReports : PrintTask
    {
        public override void Execute()
        {
            IEnumerable<ShiftReport> reports = Context.GetVariable<IEnumerable<ShiftReport>>("ShiftReports");

            if (reports != null && reports.Any())
            {
                foreach (var report in reports)
                {
                    PrintService.PrintShiftReport(report);
                }
            }

            ChooseTransition();
        }
    }
}
