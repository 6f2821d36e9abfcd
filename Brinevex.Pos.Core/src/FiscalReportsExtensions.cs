namespace Brinevex.Pos.Core
{
    public static class FiscalReportsExtensions
    {
        /// <summary>
        /// True when the Z report is among the requested reports.
        /// </summary>
        public static bool IsZReport(this FiscalReports reports)
        {
            return reports.HasFlag(FiscalReports.ZReport);
        }
    }
}
