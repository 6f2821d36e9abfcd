/*
 * A base for tasks that each print one fiscal report. Execute skips to the next transition unless
 * the service exists, the printer is enabled and the subclass's ShouldPrintReport agrees. Printing
 * publishes a busy message, checks printer status (retrying one second apart while errors are
 * reported), then calls the subclass's OnPrint. When the command finishes, the task optionally
 * waits Timeout seconds, clears the busy message and moves on. Each step attaches one handler to
 * both Completed and Error and detaches it first thing, so one result is handled once.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Brinevex.Pos.FiscalPrinter.Tasks.Reports
{
    public abstract class PrintReportBaseTask : Workflow.Task
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Belongs to each instance and is never reset, so it counts every errored status check of
        /// this task.
        /// </summary>
        private int errorCounter;

        /// <summary>
        /// Static and not generic, so one resolved service is shared by every report task type and
        /// instance.
        /// </summary>
        private static IFiscalPrinterService _service;

        protected abstract string Message { get; }

        /// <summary>
        /// Read from the task variable "Timeout" through Convert.ToInt32, so a stored "3" gives 3;
        /// a missing value gives null, and zero or below means no wait.
        /// </summary>
        protected virtual int? Timeout
        {
            get
            {
                object value = GetVariable("Timeout");

                if (value != null)
                {
                    return Convert.ToInt32(value);
                }

                return null;
            }
        }

        public override void Execute()
        {
            if (this.Service != null && this.Service.IsPrinterEnabled && this.ShouldPrintReport())
            {
                this.PrintReport();
            }
            else
            {
                this.ChooseTransition();
            }
        }

        protected IFiscalPrinterService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = BrinevexContainer.Resolve<IFiscalPrinterService>();
                }

                return _service;
            }
        }

        protected abstract bool ShouldPrintReport();

        protected abstract void OnPrint();

        private void PrintReport()
        {
            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload
            {
                IsBusy = true,
                Message = this.Message
            });

            this.CheckStatusBeforePrint();
        }

        private void CheckStatusBeforePrint()
        {
            this.Service.Completed += OnStatusCompleted;
            this.Service.Error += OnStatusCompleted;

            this.Service.CheckPrinterStatus();
        }

        /// <summary>
        /// Traced: errors on checks 1 to 5 raise the counter from 0 to 5 with a retry each time; an
        /// error on the sixth check fails the test and printing goes ahead anyway.
        /// </summary>
        private void OnStatusCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            this.Service.Completed -= OnStatusCompleted;
            this.Service.Error -= OnStatusCompleted;

            if (e.HasErrors && this.errorCounter < 5)
            {
                this.errorCounter++;

                this.RunWithTimer(1, () =>
                {
                    this.CheckStatusBeforePrint();
                });

                return;
            }

            this.ExecutePrintTask();
        }

        private void ExecutePrintTask()
        {
            this.Service.Completed += this.OnCommandCompleted;
            this.Service.Error += this.OnCommandCompleted;

            this.OnPrint();
        }

        /// <summary>
        /// Completed and Error are handled alike here, so the task moves on after either outcome of
        /// the print command.
        /// </summary>
        private void OnCommandCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            this.Service.Completed -= this.OnCommandCompleted;
            this.Service.Error -= this.OnCommandCompleted;

            if (this.Timeout != null)
            {
                if (this.Timeout.Value > 0)
                {
                    this.RunWithTimer(this.Timeout.Value, () =>
                    {
                        this.MoveToTransition();
                    });
                    return;
                }
            }

            this.MoveToTransition();
        }

        /// <summary>
        /// A one-shot timer: the tick handler detaches itself and stops the timer before running
        /// the callback, so the callback runs once, on the creating thread's dispatcher.
        /// </summary>
        private void RunWithTimer(int seconds, Action callback)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(seconds));

            EventHandler timerHandler = null;

            timerHandler = (s, ea) =>
            {
                timer.Tick -= timerHandler;
                timer.IsEnabled = false;

                callback();
            };

            timer.Tick += timerHandler;

            timer.Start();
        }

        private void MoveToTransition()
        {
            // The null payload follows the IsBusy payload published in PrintReport, before the
            // transition is chosen.
            EventAggregator.Instance.GetEvent<BusyEvent>().Publish(null);

            this.ChooseTransition();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Both handler pairs are detached because a task disposed mid-print may still be
            // attached at either stage.
            if (this.Service != null)
            {
                this.Service.Completed -= this.OnStatusCompleted;
                this.Service.Error -= this.OnStatusCompleted;

                this.Service.Completed -= this.OnCommandCompleted;
                this.Service.Error -= this.OnCommandCompleted;
            }
        }
    }
}
