/*
 * Prints the fiscal receipt for a paid order and then moves the workflow on. Printing is skipped,
 * ending in Success or Back, when the order is empty, no payment is fiscal, or the printer is
 * missing or disabled. Printers implementing IPrintInvoiceCapable print from the "Document"
 * context variable and transition immediately. Other printers print the Order asynchronously, so
 * the transition waits for their Completed event. An Error starts a dialog-driven recovery loop:
 * status check, then closing the open fiscal transaction, ending in Cancel or application
 * shutdown.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class PrintFiscalReceipt : BrinevexWorkflowTask
    {
		/// <summary>
		/// Resolved in Execute and shared by every event handler; it stays null if Execute returns
		/// before resolving it.
		/// </summary>
		IFiscalPrinterService service;

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        const string SUCCESS_TRANSITION_NAME = "Success";
        const string BACK_TRANSITION_NAME = "Back";

        public override bool AcceptsBack
        {
            get
            {
                return false;
            }
        }

        private bool HasBackTransition
        {
            get
            {
                return Transitions.Any(x => x.Name == BACK_TRANSITION_NAME);
            }
        }

        /// <summary>
        /// Back is returned only when the workflow defines it and the print dialog is enabled, so
        /// the flow returns to that dialog; otherwise Success.
        /// </summary>
        private string SuccessTransitionName
        {
            get
            {
                if (HasBackTransition && ApplicationData.Instance.ShowPrintReceiptDialog)
                {
                    return BACK_TRANSITION_NAME;
                }

                return SUCCESS_TRANSITION_NAME;
            }
        }

        public override void Execute()
        {
            if (!Order.HasItems)
            {
                // An empty order goes straight to Success, even when Back exists.
                ChooseTransition(SUCCESS_TRANSITION_NAME);
                return;
            }

            // Set by an earlier step; it must not be null, because Any is called on it directly.
            var payments = Context.GetVariable<System.Collections.Generic.IEnumerable<Payment>>("PAYMENTS");

            if (!payments.Any(x => x.PaymentType.IsFiscal))
            {
                if (HasBackTransition && ApplicationData.Instance.ShowPrintReceiptDialog)
                {
                    // The warning is shown only when the flow will return to the print dialog,
                    // where the user would otherwise expect a receipt.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("ReceiptPrinter.Receipt.PaymentTypes.PrintDisabled"), NotificationMessageType.Warning));
                }

                Continue();
                return;
            }

            // Resolved only after the fiscal-payment check, so non-fiscal sales never touch the
            // printer service.
            service = BrinevexContainer.Resolve< IFiscalPrinterService>();

			if (service != null && service.IsPrinterEnabled)
			{
				if (service is IPrintInvoiceCapable)
				{
					var settings = ((IPrintInvoiceCapable)service).GetPrinterSettings();
					var document = Context.GetVariable<Document>("Document");

					if (settings.IsEscPosPrinter)
					{
						// A clone is built so that its discount, items and payments can be
						// replaced without changing the context Document. Zero-quantity lines are
						// dropped and the payments are attached.
						var clone = document.Clone(false) as Document;

						clone.Discount = document.Discount.Clone() as Discount;
						clone.Items = document.Items.Where(x => x.Quantity != 0).Select(x => x.Clone() as DocumentItem).ToList();
						clone.Payments = payments.ToList();

						((IPrintInvoiceCapable)service).PrintReceipt(clone);
					}
					else
					{
						IPrintService printService = BrinevexContainer.Resolve<IPrintService>();

						if (printService != null)
						{
							// Non-ESC/POS printers get the original document formatted through
							// IPrintService. If that service does not resolve, nothing prints, but
							// the flow still continues.
							printService.PrintInvoice(document, settings);
						}
					}

					// The invoice-capable path attaches no event handlers, so it transitions
					// immediately.
					Continue();
					return;
				}
				else
				{
					// This path returns without transitioning, because the printer event handlers
					// choose the next step.
					PrintReceiptForOrder();

					return;
				}
			}

			// Reached when the printer did not resolve or is disabled.
			Continue();
		}

		private void Continue()
        {
            ChooseTransition(SuccessTransitionName);
        }

        private void PrintReceiptForOrder()
        {
            var payments = Context.GetVariable<System.Collections.Generic.IEnumerable<Payment>>("PAYMENTS");

            // A zero or negative total skips printing and continues.
            if(Order.Total > 0)
            {
                if (payments.Any(x => x.PaymentType.IsFiscal))
                {
                    // Handlers are attached before PrintReceipt, so a completion or error raised
                    // during the call is not missed.
                    service.Completed += OnPrintCompleted;
                    service.Error += OnPrintReceiptError;

                    // With an order discount and registered plugins, every handler is applied to a
                    // clone, leaving the live Order unchanged. If any handler disallows zero
                    // prices, zero-priced lines are stripped from that copy.
                    if (Order.Discount.IsSet() && DiscountPluginResolver.Handlers.Any())
                    {
                        var copy = Order.Clone() as Order;

                        var shouldRemoveZeroPriceItems = false;

                        DiscountPluginResolver.Handlers.ForEach(x => {
                            
                            x.Apply(copy);

                            if (!x.IsZeroPriceAllowed)
                            {
                                shouldRemoveZeroPriceItems = true;
                            }
                        });

                        if(shouldRemoveZeroPriceItems)
                        {
                            // Remove zero price items if any.
                            if (copy.Any(x => x.Price == 0))
                            {
                                RemoveZeroPriceItems(copy);
                            }
                        }

                        service.PrintReceipt(copy, payments);
                    }
                    else
                    {
                        // Remove zero price items if any. Fiscal printers won't accept them.
                        if (Order.Any(x => x.Price == 0))
                        {
                            // Without an order discount, zero-price lines are stripped only if at
                            // least one plugin disallows them; otherwise Order prints unchanged.
                            if(DiscountPluginResolver.Handlers.Any(x=> !x.IsZeroPriceAllowed))
                            {
                                var copy = Order.Clone() as Order;

                                RemoveZeroPriceItems(copy);

                                service.PrintReceipt(copy, payments);
                                return;
                            }
                        }

                        service.PrintReceipt(Order, payments);
                    }

                    return;
                }
            }

            Continue();
        }

        /// <summary>
        /// Mutates and returns the same instance. ToList snapshots the matches so that Remove does
        /// not alter the sequence being enumerated.
        /// </summary>
        private Order RemoveZeroPriceItems(Order order)
        {
            foreach (var item in order.Where(x => x.Price == 0).ToList())
            {
                order.Remove(item);
            }

            return order;
        }

        private void OnPrintCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            Continue();
        }

        private void OnPrintReceiptError(object sender, FiscalPrinterStatusEventArgs e)
        {
            string errorSummary = string.Empty;

            // Printer messages are joined one per line; without them a generic translated error is
            // used.
            if (e.HasErrors && e.ErrorMessages != null)
            {
                errorSummary = string.Join("\n", e.ErrorMessages);
            }
            else
            {
                errorSummary = TranslationService.GetTranslation("FiscalPrinter.Error");
            }

            NotifyAndFixErrors(errorSummary);
        }
       
        private void NotifyAndFixErrors(string error)
        {
            // A null dialog result counts as No, just like an explicit No.
            var continueWork = BrinevexContainer.Resolve<IDialogService>().ShowDialog(string.Format("{0}\n\n{1}", error, TranslationService.GetTranslation("FiscalPrinter.PrintReceipt.Error.Continue")),
                TranslationService.GetTranslation("FiscalPrinter.PrintReceipt.Error"),
                MessageBoxButton.YesNo,
                DialogType.Error);

            // If user doesn't choose to continue, shut the application.
            if(!continueWork.GetValueOrDefault())
            {
                // Shut down application.
                if(Application.Current != null)
                {
                    // Without a current WPF Application, nothing is shut down and no transition is
                    // chosen.
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // Show printer progress bar.
                EventAggregator.Instance.GetEvent<BusyEvent>().Publish(new BusyPayload
                {
                    IsBusy = true,
                    Icon = icon,
                    Message = TranslationService.GetTranslation("FiscalPrinter.PrintReceipt.Error.CheckStatus")
                });

                // The busy overlay is published before the status check starts.
                CheckStatusAndVoid();
            }
        }

        private void CheckStatusAndVoid()
        {
            // Detaches the original print handlers, so a late Completed cannot continue the flow
            // as a success during recovery.
            RemovePrinterEventListeners();

            service.Completed += OnStatusCheckCompleted;

            service.CheckPrinterStatus();
        }

        private void OnStatusCheckCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            // Detached first, so each status check is answered once. A fresh subscription is made
            // for every retry.
            service.Completed -= OnStatusCheckCompleted;

            // A still-failing printer repeats the dialog. The loop ends only on a clean status or
            // when the user declines.
            if (e.HasErrors)
            {
                string errorSummary = string.Join("\n", e.ErrorMessages);

                // Printer is still in error status. Notify again.
                NotifyAndFixErrors(errorSummary);
                return;
            }

            // Cleanup printer event listeners.
            RemovePrinterEventListeners();

            // Listen for status complete again.
            service.Completed += OnVoidAndUnblockCompleted;

            // Cancel fiscal transaction if any.
            service.CloseOpenedFiscalTransaction();
        }

        /// <summary>
        /// Final recovery step: once the open fiscal transaction is closed, the user is warned and
        /// the flow cancels back.
        /// </summary>
        private void OnVoidAndUnblockCompleted(object sender, FiscalPrinterStatusEventArgs e)
        {
            service.Completed -= OnVoidAndUnblockCompleted;

            if (e.HasErrors)
            {
                string errorSummary = string.Join("\n", e.ErrorMessages);

                NotifyAndFixErrors(errorSummary);

                return;
            }

            var messageTitle = TranslationService.GetTranslation("FiscalPrinter.PrintReceipt.Error.Voided");
            var message = TranslationService.GetTranslation("FiscalPrinter.PrintReceipt.Error.Voided.Info");

            // The modal OK dialog blocks until it is acknowledged, before the Cancel transition.
            BrinevexContainer.Resolve<IDialogService>().ShowDialog(message, messageTitle, MessageBoxButton.OK, DialogType.Warning);

            // Return to payment screen.
            ChooseTransition(TransitionType.Cancel);

            // Cleanup printer event listeners.
            RemovePrinterEventListeners();
        }

        /// <summary>
        /// Handlers are detached on disposal, so a disposed task receives no further printer
        /// callbacks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            RemovePrinterEventListeners();
        }

        /// <summary>
        /// Removing a handler that is not attached is a no-op, so this can run at any stage of the
        /// flow.
        /// </summary>
        private void RemovePrinterEventListeners()
        {
            if(service != null)
            {
                // Remove event handlers.
                service.Completed -= OnVoidAndUnblockCompleted;
                service.Completed -= OnStatusCheckCompleted;
                service.Completed -= OnPrintCompleted;
                service.Error -= OnPrintReceiptError;
            }
        }

		/// <summary>
		/// A vector path shown as the icon of the busy overlay during recovery.
		/// </summary>
		private static Geometry icon = Geometry.Parse("M408.5,160.5v-88h-305v88H50v203h53.333V308H408.5v55.5H462v-203H408.5z M368.5,160.5h-225v-48h225 V160.5z M422.334,211.267c-6.682,0-12.1-5.418-12.1-12.101s5.418-12.1,12.1-12.1s12.101,5.417,12.101,12.1 S429.016,211.267,422.334,211.267z M367.833,439.5H143.5v-97h224.333V439.5z");
    }
}
