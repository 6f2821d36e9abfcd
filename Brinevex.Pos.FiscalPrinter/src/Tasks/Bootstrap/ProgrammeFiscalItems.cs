/*
 * A bootstrap task that sends the fiscal printer product list to the printer service when a
 * printer is enabled, then follows the asynchronous result through service events. Execute
 * resolves the service and either starts the write or moves straight on.
 * ValidateFiscalItemsAndContinue subscribes four handlers, reports progress 0 and calls
 * SaveFiscalItems. Progress events advance a counter, and item errors are collected and optionally
 * shown in a reused dialog on the UI thread. Completed or Error then unsubscribes, stores the
 * failed products under FAILED_FISCAL_ITEMS and chooses either the normal transition or Break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using System.Windows.Threading;
using Brinevex.Common.Text;
using Brinevex.Common.Logging;
using Brinevex.Pos.FiscalPrinter.Views.Dialogs;

namespace Brinevex.Pos.FiscalPrinter.Tasks.Bootstrap
{
    public class ProgrammeFiscalItems : BootstrapTaskBase
    {
        private static ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Resolved again on each Execute and shared by every handler and by ClearEventListeners.
        /// </summary>
        private IFiscalPrinterService service;

        /// <summary>
        /// Translated format text that OnProgressChanged fills with the running count as {0} and
        /// the total as {1}.
        /// </summary>
        private string productMessage;

        /// <summary>
        /// A single instance, recreated per run and then changed in place for every progress
        /// report.
        /// </summary>
        private BootstrapProgressEventArgs progressEventArgs;

        /// <summary>
        /// Kept across item errors and across runs; only its Product is swapped for each failed
        /// item.
        /// </summary>
        private WriteItemErrorDialog errorDialog;
        /// <summary>
        /// Resolved lazily, the first time an item error dialog has to be shown.
        /// </summary>
        private IDialogService dialogService;

        /// <summary>
        /// Created on the first item error and cleared at the start of Execute, so a rerun starts
        /// with no failures; the same list object is stored in the workflow context.
        /// </summary>
        private List<Product> failedFiscalProducts;

        public override string Message
        {
            get
            {
                return TranslationService.GetTranslation("FiscalPrinter.Check");
            }
        }

        /// <summary>
        /// Without a resolved service, or with the printer disabled, the task skips writing and
        /// takes its normal transition.
        /// </summary>
        public override void Execute()
        {
            // The list is still null on the first run, before any item has failed.
            if(failedFiscalProducts != null)
            {
                this.failedFiscalProducts.Clear();
            }

            service = BrinevexContainer.Resolve<IFiscalPrinterService>();

            if(service != null && service.IsPrinterEnabled)
            {
                this.ValidateFiscalItemsAndContinue();
            }
            else
            {
                this.ChooseTransition();
            }
        }

        private void ValidateFiscalItemsAndContinue()
        {
            // On each bootstrap, reset this flag so that item errors are shown again.
            this.Context.SetVariable("HIDE_PROGRAMME_FISCAL_ITEM_ERROR", false);

            // A dialog kept from an earlier run starts with Remember cleared, matching the flag
            // reset above.
            if(this.errorDialog != null)
            {
                this.errorDialog.Remember = false;
            }

            this.productMessage = TranslationService.GetTranslation("FiscalPrinter.Check.AddProducts");
            this.progressEventArgs = new BootstrapProgressEventArgs();

            // The handlers are attached before SaveFiscalItems starts, so every event from the
            // write reaches them.
            this.service.Completed += OnServiceCompleted;
            this.service.ProgressChanged += OnProgressChanged;
            this.service.ItemError += OnItemError;
            this.service.Error += OnError;

            // Progress starts at 0 before the product count is known.
            this.progressEventArgs.ProgressValue = 0;
            this.ReportProgress(this.progressEventArgs);

            // Get products to be written to the fiscal printer
            var items = Singleton<ProductFacade>.Instance.GetFiscalPrinterProducts();

            // With no products to write, no service call is made and the task moves on at once.
            if (items.Any())
            {
                // The total becomes {1} in the progress text, for example "3 of 40" style output
                // for 40 products on the third event.
                this.progressEventArgs.ProgressMaximum = items.Count();

                // Starts the validation process and events are used to get the information about the current state.
                this.service.SaveFiscalItems(items);
            }
            else
            {
                this.ChooseTransition();
            }
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            // Each ProgressChanged event counts one product, so the value climbs from 1 up to
            // ProgressMaximum.
            this.progressEventArgs.ProgressValue = this.progressEventArgs.ProgressValue + 1;
            this.progressEventArgs.Message = string.Format(productMessage, this.progressEventArgs.ProgressValue, this.progressEventArgs.ProgressMaximum);
            this.ReportProgress(this.progressEventArgs);
        }

        private void OnItemError(object sender, Core.ProductEventArgs e)
        {
            // Invoke is synchronous, so the raising thread waits until the dialog closes and
            // e.Cancel is set before the handler returns.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.failedFiscalProducts == null)
                {
                    this.failedFiscalProducts = new List<Product>();
                }

                this.failedFiscalProducts.Add(e.Product);

                // When the context flag is true the dialog is skipped, but the failed product is
                // still recorded above.
                if (!this.Context.GetVariable<bool>("HIDE_PROGRAMME_FISCAL_ITEM_ERROR"))
                {
                    if(this.dialogService == null)
                    {
                        this.dialogService = BrinevexContainer.Resolve<IDialogService>();
                    }

                    if(this.errorDialog == null)
                    {
                        this.errorDialog = new WriteItemErrorDialog(e.Product);
                    }
                    else
                    {
                        this.errorDialog.Product = e.Product;
                    }

                    // ShowDialog returns a nullable bool; only an explicit false sets Cancel,
                    // while true or null lets the write go on.
                    if (this.dialogService.ShowDialog(this.errorDialog) == false)
                    {
                        e.Cancel = true;
                    }
                }
            }));
        }

        private void OnError(object sender, FiscalPrinterStatusEventArgs e)
        {
            string exceptionMessage;

            // Several printer messages are joined one per line; without any, a translated
            // unavailable text is used.
            if (e.ErrorMessages != null)
            {
                exceptionMessage = string.Join("\n", e.ErrorMessages);
            }
            else
            {
                exceptionMessage = TranslationService.GetTranslation("FiscalPrinter.Check.Unavailable");
            }

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClearEventListeners();
                // The stored value is null if no item error happened before the failure.
                SetFailedItemsVariable();

                base.SetError(new Exception(exceptionMessage));

                this.ChooseTransition(Workflow.TransitionType.Break);
            }));
        }

        /// <summary>
        /// Runs on the thread that raised Completed, and any failed item turns a finished write
        /// into an error with a Break transition.
        /// </summary>
        private void OnServiceCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            this.ClearEventListeners();

            if (failedFiscalProducts != null && failedFiscalProducts.Count > 0)
            {
                SetFailedItemsVariable();

                // Indicates that the process should be exited with an error
                string message = TranslationService.GetTranslation("FiscalPrinter.Check.AddProducts.Error.FailedProducts");

                // As an error is set, the task doesn't auto-move to the transition, hence manual move.
                this.SetError(new Exception(message));

                this.ChooseTransition(Workflow.TransitionType.Break);

                return;
            }

            this.ChooseTransition();
        }

        private void SetFailedItemsVariable()
        {
            this.Context.SetVariable("FAILED_FISCAL_ITEMS", this.failedFiscalProducts);
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this may run more than once, as
        /// it does from Dispose after Completed or Error.
        /// </summary>
        private void ClearEventListeners()
        {
            if (this.service != null)
            {
                this.service.Completed -= OnServiceCompleted;
                this.service.ProgressChanged -= OnProgressChanged;
                this.service.ItemError -= OnItemError;
                this.service.Error -= OnError;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            ClearEventListeners();
        }
    }
}
