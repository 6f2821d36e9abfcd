/*
 * A modal dialog where the user picks the daily (Z), sub (X) and items reports to print when
 * closing the fiscal day. The constructor checks the boxes from the service's FiscalReports flags,
 * or all of them when no service resolves, and lets a session flag turn the X report off. The
 * dialog is its own data context. OnContinue saves the choices back into the service flags and
 * raises ReportsSelected, which CloseFiscalDay handles, and only then sets DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Presentation.Views.Dialogs;

namespace Brinevex.Pos.FiscalPrinter.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for FiscalReportSelection.xaml
    /// </summary>
    public partial class FiscalReportSelection : ModalDialog
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IFiscalPrinterService service;

        public FiscalReportSelection()
        {
            this.InitializeComponent();

            // The X report option stays enabled unless the session flag below clears it.
            this.IsXReportEnabled = true;

            service = BrinevexContainer.Resolve<IFiscalPrinterService>();

            if (service == null)
            {
                logger.Warning("Fiscal printer service not intitialized. Set default values.");

                this.PrintSubReport = this.PrintItemsReport = this.PrintDailyReport = true;
            }
            else
            {
                this.PrintDailyReport = service.FiscalReports.HasFlag(FiscalReports.ZReport);
                this.PrintSubReport = service.FiscalReports.HasFlag(FiscalReports.XReport);
                this.PrintItemsReport = service.FiscalReports.HasFlag(FiscalReports.ItemsReport);

                // The session flag overrides the stored preference, both unchecking and disabling
                // the X report.
                if(Session.Get<bool>("XReportDisabled"))
                {
                    this.PrintSubReport = false;
                    this.IsXReportEnabled = false;
                }
            }

            (this.Content as FrameworkElement).DataContext = this;
        }

        public override bool AllowBackdrop
        {
            get
            {
                return false;
            }
        }

        public bool PrintDailyReport { get; set; }

        /// <summary>
        /// Maps to XReport in the service flags and goes out as IsPaymentReportSelected.
        /// </summary>
        public bool PrintSubReport { get; set; }

        public bool PrintItemsReport { get; set; }

        public bool IsXReportEnabled { get; set; }

        public event System.EventHandler<ReportSelectionEventArgs> ReportsSelected;

        private void OnContinue(object sender, System.Windows.RoutedEventArgs e)
        {
            if(service != null)
            {
                // Flags are built up from None; for example, daily and items checked gives ZReport
                // | ItemsReport, saved so the next dialog opens with the same choices.
                FiscalReports reports = FiscalReports.None;

                if(this.PrintDailyReport)
                {
                    reports |= FiscalReports.ZReport;
                }
                if (this.PrintSubReport)
                {
                    reports |= FiscalReports.XReport;
                }
                if (this.PrintItemsReport)
                {
                    reports |= FiscalReports.ItemsReport;
                }

                service.FiscalReports = reports;
            }

            // DialogResult is set only when a handler is attached; with none, the dialog stays
            // open.
            if (this.ReportsSelected != null)
            {
                this.ReportsSelected(this, new ReportSelectionEventArgs
                {
                    IsDailyReportSelected = this.PrintDailyReport,
                    IsPaymentReportSelected = this.PrintSubReport,
                    IsItemsReportSelected = this.PrintItemsReport
                });

                DialogResult = true;
            }
        }
    }
}
