/*
 * Prints the items report through the shared fiscal printer service when the close-day choice
 * PRINT_ITEMS_REPORT is true. Status checks, busy display and transitions come from
 * PrintReportBaseTask.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;

namespace Brinevex.Pos.FiscalPrinter.Tasks.Reports
{
    public class PrintItemsReport : PrintReportBaseTask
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
                    _message = TranslationService.GetTranslation("FiscalPrinter.CloseFiscalDay.ItemsReport.InProgress");
                }

                return _message;
            }
        }

        protected override void OnPrint()
        {
            this.Service.PrintItemsReport();
        }

        protected override bool ShouldPrintReport()
        {
            return this.Context.GetVariable<bool>("PRINT_ITEMS_REPORT");
        }
    }
}
