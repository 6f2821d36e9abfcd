/*
 * Carries which of the daily, payment and items reports the user chose to print.
 */
using System;

namespace Brinevex.Pos.FiscalPrinter
{
    public class ReportSelectionEventArgs : EventArgs
    {
        public bool IsDailyReportSelected { get; set; }

        public bool IsPaymentReportSelected { get; set; }

        public bool IsItemsReportSelected { get; set; }
    }
}
