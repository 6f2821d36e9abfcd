/*
 * Print dialog action that prints the current workflow's document as an invoice. Initialize reads
 * the "Document" variable, passes it to IPrintService, and turns any exception into a log entry
 * plus an error notification instead of letting it escape. Type load failures get extra logging of
 * the loader details.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Helpers;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Reflection;
using System.Windows.Media;

namespace Brinevex.Pos.Print
{
    [Region("ReceiptPrintDialog")]
    [Plugin]
    public class PrintDialogActionInvoicePlugin : IReceiptDialogActionPlugin
    {
        public string DisplayName => TranslationService.GetTranslation("Order.Print.Dialog.Invoice");

        public int DisplayIndex => 10;

        public bool IsEnabled => true;

        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger<PrintDialogActionInvoicePlugin>();
        /// <summary>
        /// Path markup for the dialog button icon, parsed once for the whole type.
        /// </summary>
        static Geometry _icon = Geometry.Parse("M408.5,138V50h-305v88H50v203h53.5v121h305V341H462V138H408.5z M368.5,422h-225V293h225V422z M368.5,138\n" +
"        h-225V90h225V138z M422.334,188.767c-6.682,0-12.1-5.418-12.1-12.101s5.418-12.1,12.1-12.1s12.101,5.417,12.101,12.1\n" +
"        S429.016,188.767,422.334,188.767z M296.334,380.189h-127.19v-22.515h127.19V380.189z M344,338.66H169.144v-22.515H344V338.66z");

        static PrintDialogActionInvoicePlugin()
        {
            // Freezing makes the shared geometry read-only, so every instance and thread can use
            // the same object.
            _icon.Freeze();
        }

        public Geometry Icon
        {
            get
            {
                return _icon;
            }
        }

        public void Initialize()
        {
            // A workflow without a "Document" variable makes the action do nothing.
            var document = BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<Document>("Document");

            if (document != null)
            {
                try
                {
                    var printerService = BrinevexContainer.Resolve<IPrintService>();

                    // A null service is skipped without an error.
                    printerService?.PrintInvoice(document);
                }
                catch (TypeInitializationException ex)
                {
                    logger.Info("TypeInitializationException caught. Cheking for type load exceptions.");
                    logger.Error(ex);

                    // Type load failures can arrive wrapped in a TypeInitializationException; the
                    // inner exception is unwrapped so its loader details are logged too.
                    if (ex.InnerException != null && ex.InnerException is ReflectionTypeLoadException typeLoadException)
                    {
                        SystemHelper.LogTypeLoadException(typeLoadException, logger);
                    }

                    ShowError(ex);
                }
                catch (ReflectionTypeLoadException ex)
                {
                    SystemHelper.LogTypeLoadException(ex, logger);

                    ShowError(ex);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowError(ex);
                }
            }
        }

        private static void ShowError(Exception ex)
        {
            // Publishes the exception message as an error notification.
            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Core.Models.Notification(ex.Message, NotificationMessageType.Error));
        }
    }
}
