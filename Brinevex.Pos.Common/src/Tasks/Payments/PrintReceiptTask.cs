/*
 * Prints a receipt synchronously and always continues the workflow. An empty order goes straight
 * to Success. Otherwise, when any payment is fiscal and the fiscal printer resolves and is
 * enabled, a trimmed clone of the "Document" context variable is printed through
 * IPrintInvoiceCapable. Every exception is logged and shown to the user as a warning instead of
 * stopping the flow. Without fiscal payments a warning may be shown, and the task then continues
 * to Back or Success.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class PrintReceiptTask : BrinevexWorkflowTask
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PrintReceiptTask>();

        private const string SUCCESS_TRANSITION_NAME = "Success";
        private const string BACK_TRANSITION_NAME = "Back";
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

        private string SuccessTransitionName
        {
            get
            {
                // Back is chosen only when the workflow defines it and the print dialog is
                // enabled, returning the user to that dialog.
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
                ChooseTransition(SUCCESS_TRANSITION_NAME);
                return;
            }

            var payments = Context.GetVariable<IEnumerable<Payment>>("PAYMENTS");

            // "PAYMENTS" must be present; a null value would make Any throw.
            if (payments.Any(x=> x.PaymentType.IsFiscal))
            {
				var service = BrinevexContainer.Resolve<IFiscalPrinterService>();

				if (service != null && service.IsPrinterEnabled)
				{
					try
					{
						var document = Context.GetVariable<Document>("Document");
						// Cloning keeps the context Document untouched while zero-quantity lines
						// are removed and payments are attached. If the service does not implement
						// IPrintInvoiceCapable, the cast throws and the general catch shows that
						// as a warning.
						var clone = document.Clone(false) as Document;

						clone.Discount = document.Discount.Clone() as Discount;
						clone.Items = document.Items.Where(x => x.Quantity != 0).Select(x => x.Clone() as DocumentItem).ToList();
						clone.Payments = payments.ToList();
						((IPrintInvoiceCapable)service).PrintReceipt(clone);
					}
                    catch (TypeInitializationException ex)
                    {
                        // A type initializer failure can wrap a ReflectionTypeLoadException, so
                        // the inner exception is unpacked and passed to
                        // SystemHelper.LogTypeLoadException.
                        logger.Info("TypeInitializationException caught. Cheking for type load exceptions.");
                        logger.Error(ex);

                        if (ex.InnerException != null && ex.InnerException is ReflectionTypeLoadException)
                        {
                            SystemHelper.LogTypeLoadException((ReflectionTypeLoadException)ex.InnerException, logger);
                        }

                        ShowError(ex);
                    }
                    catch(ReflectionTypeLoadException ex)
                    {
						// The specific catches must precede the general Exception catch, or they
						// would never run.
						SystemHelper.LogTypeLoadException(ex, logger);
                        ShowError(ex);
                    }
                    catch (System.Exception ex)
					{
						logger.Error(ex);
                        ShowError(ex);
                    }
				}

				// Reached after a print, a caught failure, or a disabled printer; the flow moves
				// on in every case.
				Continue();
                return;
            }
            else
			{
                if(HasBackTransition && ApplicationData.Instance.ShowPrintReceiptDialog)
				{
                    // The warning is shown only when the flow will return to the print dialog.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(TranslationService.GetTranslation("ReceiptPrinter.Receipt.PaymentTypes.PrintDisabled"), NotificationMessageType.Warning));
                }
            }

            Continue();
        }

        /// <summary>
        /// The exception message is shown as a warning notification rather than a blocking dialog.
        /// </summary>
        private static void ShowError(System.Exception ex)
        {
			EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Warning));
		}

		private void Continue()
        {
            ChooseTransition(SuccessTransitionName);
        }
	}
}
