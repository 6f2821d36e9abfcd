/*
 * Prints the Z report through the shared fiscal printer service when the close-day choice
 * PRINT_DAILY_REPORT is true. Status checks, busy display and transitions come from
 * PrintReportBaseTask.
 */
using Brinevex.Pos.Common.Events;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;

namespace Brinevex.Pos.FiscalPrinter.Tasks.Reports
{
    public class PrintDailyReport : PrintReportBaseTask
    {
        /// <summary>
        /// The translated busy text is fetched once and cached for all instances.
        /// </summary>
        private static string _message;

        protected override string Message
        {
            get
            {
                if (_message == null)
                {
                    _message = TranslationService.GetTranslation("FiscalPrinter.CloseFiscalDay.DailyReport.InProgress");
                }

                return _message;
            }
        }

        protected override void OnPrint()
        {
            this.Service.PrintZReport();
        }

        protected override bool ShouldPrintReport()
        {
            return this.Context.GetVariable<bool>("PRINT_DAILY_REPORT");
        }
    }
}
