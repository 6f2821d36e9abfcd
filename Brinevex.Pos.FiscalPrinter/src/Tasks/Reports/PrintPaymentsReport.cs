/*
 * Gives the shared report task three things: a check of the PRINT_PAYMENTS_REPORT context flag, a
 * call that prints an X report, and a translated in-progress message.
 */
using Brinevex.Common.Text;

namespace Brinevex.Pos.FiscalPrinter.Tasks.Reports
{
    public class PrintPaymentsReport : PrintReportBaseTask
    {
        /// <summary>
        /// Cached once per process.
        /// </summary>
        private static string _message;

        protected override string Message
        {
            get
            {
                // The translation is looked up on the first read, and the static field shares that
                // text across every instance of this task.
                if(_message == null)
                {
                    _message = TranslationService.GetTranslation("FiscalPrinter.CloseFiscalDay.SubReport.InProgress");
                }

                return _message;
            }
        }

        protected override void OnPrint()
        {
            this.Service.PrintXReport();
        }

        protected override bool ShouldPrintReport()
        {
            // Set from the Payments report checkbox.
            return this.Context.GetVariable<bool>("PRINT_PAYMENTS_REPORT");
        }
    }
}
