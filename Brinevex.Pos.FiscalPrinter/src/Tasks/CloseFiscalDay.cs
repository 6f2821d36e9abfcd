/*
 * Shows the fiscal report selection dialog when the printer is enabled and stores the user's
 * choices in the workflow variables that the report tasks read. The dialog is opened by publishing
 * ModalDialogEvent. On confirmation the handler copies the three flags and queues the normal
 * transition at Background priority. A false dialog result ends the task with Break instead.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.FiscalPrinter.Views.Dialogs;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Facade.Services;
using System;
using System.Windows;
using Brinevex.Workflow;
using System.Windows.Threading;

namespace Brinevex.Pos.FiscalPrinter.Tasks
{
    /// <summary>
    /// Represents the task executed when administrator closes the fiscal day.
    /// Checks if the fiscal printer is enabled and shows a dialog to user to select reports to print.
    /// </summary>
    public class CloseFiscalDay : Workflow.Task
    {
        public override void Execute()
        {
            IFiscalPrinterService service = BrinevexContainer.Resolve<IFiscalPrinterService>();

            if (service != null && service.IsPrinterEnabled)
            {
                FiscalReportSelection dialog = new FiscalReportSelection();

                // The transition is queued on the dispatcher rather than taken here, so it runs
                // after the dialog's own code has finished.
                EventHandler<ReportSelectionEventArgs> handlder = (sender, e) =>
                {
                    base.Context.SetVariable("PRINT_ITEMS_REPORT", e.IsItemsReportSelected);
                    base.Context.SetVariable("PRINT_PAYMENTS_REPORT", e.IsPaymentReportSelected);
                    base.Context.SetVariable("PRINT_DAILY_REPORT", e.IsDailyReportSelected);

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                   {
                       this.ChooseTransition();
                   }), DispatcherPriority.Background);
                };

                dialog.ReportsSelected += handlder;

                var mvvm = new ModalDialogPayload(dialog);

                EventAggregator.Instance.GetEvent<ModalDialogEvent>().Publish(mvvm);

                // The handler is detached as soon as Publish returns, so a later dialog cannot
                // write into this context.
                dialog.ReportsSelected -= handlder;

                // The normal transition only comes from the handler queued above; a false result
                // takes Break here.
                if (mvvm.Result == false)
                {
                    base.ChooseTransition(TransitionType.Break);

                    return;
                }
            }
            else
            {
                this.ChooseTransition();
            }
        }
    }
}
