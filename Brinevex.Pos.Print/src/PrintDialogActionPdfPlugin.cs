/*
 * Adds a save-as-PDF action to the receipt print dialog. When run, it takes the current workflow's
 * "Document" variable, asks the user for a target file and hands the document to the registered
 * print service to write it. Success and failure both reach the user as notifications published
 * through the event aggregator, and failures are also logged. The logger and the icon geometry are
 * built once per type in the static constructor and shared by every instance.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Microsoft.Win32;
using System;
using System.Windows.Media;

namespace Brinevex.Pos.Print
{
    [Region("ReceiptPrintDialog")]
    [Plugin]
    public class PrintDialogActionPdfPlugin : IReceiptDialogActionPlugin
    {
        private static readonly ILogger logger;

        /// <summary>
        /// Looked up through the translation service on every read, so it follows whatever
        /// translation is current at that moment.
        /// </summary>
        public string DisplayName => TranslationService.GetTranslation("Buttons.SavePdf");

        public int DisplayIndex => 100;

        public bool IsEnabled => true;

        private static Geometry _icon;

        static PrintDialogActionPdfPlugin()
        {
            logger = LoggerFactory.GetLogger<PrintDialogActionPdfPlugin>();

            _icon = System.Windows.Media.Geometry.Parse("M89.8,65.2c-4.9,0-10.6,0.7-16.4,1.7l-4.1,0.8l-0.4,0.1c-8.2,1.7-16.4,4-23.1,6l-1.5,2.9  c10.8-3.5,19.6-5.9,26.9-7.4l0.1,0c0.3-0.1,0.6-0.1,0.9-0.2l0,0l0.1,0l3,2.7c7.5,6.1,16.5,10.8,26.5,10.8c0,0,10,0.5,10-7.3  C111.7,75.3,112,65.2,89.8,65.2z M97.4,79.7c-7.1,0-13.9-3.5-20-8.4l-2.9-2.6c0.2,0,0.4-0.1,0.5-0.1c29.5-5.3,29.7,5.1,29.7,5.1  S105.6,79.7,97.4,79.7z M68,65.1l2.4-0.5c-9.6-10.3-16-22.1-16-22.2c1.9-5.9,3.4-11.6,4.4-16.6c1-5,1.6-9.3,1.6-12.7  C60.3-1.1,50.1,0,50.1,0s-8-0.1-8,12.4c0,9,2.9,17.4,4.8,22l1.4-3.5c-1.7-4.2-4-11.3-4-18C44.3,2.6,50,2.2,50,2.2s4.9-0.2,4.9,9.9  c0,7.7-2.8,16.7-4.2,20.6L50.6,33c-0.1,0.3-0.2,0.6-0.3,0.8l-0.3,0.7l-1.8,5.1l0,0.1c-1.3,4.3-5.6,17.2-16.5,38.6  C9.8,86.5,0,95.7,0,102.1c0,7.3,8,6.9,8,6.9c10.8,0,21.9-13.3,31.2-30.4l1.7-3.3l0.1-0.3c4.8-9.5,9.1-19.8,12.3-29.6  C53.3,45.5,58.8,55.5,68,65.1z M6.6,106.1c0,0-4.4,0-4.4-4.1c0-9,28-20.4,28-20.4C15.5,107.2,6.6,106.1,6.6,106.1z");
            // Freezing makes the shared static geometry immutable, so WPF can use the same
            // instance across all plugin instances and from any thread.
            _icon.Freeze();
        }

        public Geometry Icon => _icon;

        public void Initialize()
        {
            // Reads the "Document" variable of the currently executing workflow; when it is null,
            // or no print service resolves below, the method returns without any dialog or
            // notification.
            var document = BrinevexContainer.Resolve<WorkflowExecutor>().Current.GetVariable<Document>("Document");

            if (document != null)
            {
                var printService = BrinevexContainer.Resolve<IPrintService>();

                if (printService != null)
                {
                    try
                    {
                        SaveFileDialog dialog = new SaveFileDialog();
                        // Proposes the document number as the default file name.
                        dialog.FileName = document.Number;
                        dialog.Filter = "PDF Files (*.pdf)|*.pdf|All files (*.*)|*.*";

                        // Short-circuit order matters: SaveInvoice runs only after the user
                        // confirms the dialog, and a false result from it ends the method silently
                        // with no notification.
                        if (dialog.ShowDialog() == true && printService.SaveInvoice(document, dialog.FileName))
                        {
                            // raise success event
                            EventAggregator.Instance.GetEvent<Pos.Common.Events.NotificationEvent>()
                                .Publish(new Core.Models.Notification(string.Format(TranslationService.GetTranslation("Invoices.Documents.Print.Pdf.Success"), dialog.FileName), NotificationMessageType.Info));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the dialog or the save lands here; it is logged and
                        // its message is shown to the user as an error notification.
                        logger.Error(ex);

                        EventAggregator.Instance.GetEvent<Pos.Common.Events.NotificationEvent>()
                            .Publish(new Core.Models.Notification(ex.Message, NotificationMessageType.Error));
                    }
                }
            }
        }
    }
}
