/*
 * Extension methods that print a Document, delete it through a workflow, or export it to PDF.
 * Services come from BrinevexContainer, and outcomes are reported as notifications on the shared
 * EventAggregator or through the dialog service. Printing and exporting both need IPrintService;
 * when it resolves to null they log a warning and show a no-service notification instead. Deletion
 * stores the document in the workflow's "Document" variable and attaches either the caller's
 * handlers or the static defaults here, and the completion default publishes the result as a
 * DocumentChangedEvent.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using System;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management.Documents.Views;
using System.Windows;
using Brinevex.Pos.Common.Helpers;
using System.Reflection;
using Brinevex.Workflow;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.Management.Documents.Helpers;

namespace Brinevex.Pos.Management.Documents
{
    public static class DocumentExtension
    {
        /// <summary>
        /// Shared by every method here; during static field initialization the current method is
        /// the type initializer, so DeclaringType gives DocumentExtension.
        /// </summary>
        static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Resolved again on each call; callers treat a null result as the service not being
        /// registered.
        /// </summary>
        static IPrintService GetPrintService()
        {
            return BrinevexContainer.Resolve<IPrintService>();
        }

        static void ShowNotification(string message, NotificationMessageType type)
        {
            EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(message, type));
        }

        /// <summary>
        /// Resolves the dialog service on every call and passes its nullable result back unchanged.
        /// </summary>
        public static bool? ShowDialog(string message, string title, MessageBoxButton buttons, DialogType type)
        {
            var dialogService = BrinevexContainer.Resolve<IDialogService>();

            return dialogService.ShowDialog(message, title, buttons, type);
        }

        /// <summary>
        /// No exception escapes this method: each one is logged and turned into an error
        /// notification, so callers get no signal that printing failed.
        /// </summary>
        public static void Print(this Document document)
        {
            var printService = GetPrintService();

            if (printService != null)
            {
                try
                {
                    printService.PrintInvoice(document);
                }
                catch (TypeInitializationException te)
                {
                    logger.Info("TypeInitializationException caught. Cheking for type load exceptions.");
                    logger.Error(te);

                    if (te.InnerException != null && te.InnerException is ReflectionTypeLoadException)
                    {
                        SystemHelper.LogTypeLoadException((ReflectionTypeLoadException)te.InnerException, logger);
                    }

                    // The raw exception message is shown here, while the general case below shows
                    // a translated text instead.
                    ShowNotification(te.Message, NotificationMessageType.Error);
                }
                catch (ReflectionTypeLoadException typeLoadException)
                {
                    SystemHelper.LogTypeLoadException(typeLoadException, logger);

                    ShowNotification(typeLoadException.Message, NotificationMessageType.Error);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(TranslationService.GetTranslation("Invoices.Documents.Print.Error"), NotificationMessageType.Error);
                }
            }
            else
            {
                logger.Warning("PrintService not registered.");

                ShowNotification(TranslationService.GetTranslation("Invoices.Documents.Print.Error.NoService"), NotificationMessageType.Error);
            }
        }

        /// <summary>
        /// Starts the delete workflow and returns without reporting its result, which arrives only
        /// through the Completed or Error handler. A null handler argument attaches the matching
        /// default handler from this class.
        /// </summary>
        public static void Delete(this Document document, WorkflowContextEventHandler completedHandler = null, WorkflowErrorEventHandler errorHandler = null)
        {
            var workflow = WorkflowManager.GetInstance("Brinevex.Pos.Document.Delete");

            // The default completion handler reads the document back from this variable, so the
            // name must match.
            workflow.SetVariable("Document", document);

            if (completedHandler == null)
            {
                workflow.Completed += OnDeleteDocumentWorkflowCompleted; 
            }
            else
            {
                workflow.Completed += completedHandler;
            }

            if (errorHandler == null)
            {
                workflow.Error += OnDeleteDocumentWorkflowError;
            }
            else
            {
                workflow.Error += errorHandler;
            }

            BrinevexContainer.Resolve<WorkflowExecutor>().Execute(
                new WorkflowExecutorPayload(workflow) { AutoTransition = false });
        }

        /// <summary>
        /// Uses the inner exception's message when there is one, otherwise a translated generic
        /// delete error.
        /// </summary>
        static void OnDeleteDocumentWorkflowError(WorkflowContext sender, WorkflowExceptionEventArgs e)
        {
            ShowNotification(e.InnerException?.Message ?? TranslationService.GetTranslation("Invoices.Documents.Delete.Error"),
                NotificationMessageType.Error);
        }

        /// <summary>
        /// Detaches both default handlers first, so they run at most once for this workflow. The
        /// payload follows e.Cancel: when it is true, IsCanceled is true and IsDeleted false, and
        /// when it is false the reverse; IsDoneEditing stays false.
        /// </summary>
        static void OnDeleteDocumentWorkflowCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
        {
            sender.Completed -= OnDeleteDocumentWorkflowCompleted;
            sender.Error -= OnDeleteDocumentWorkflowError;

            EventAggregator.Instance.GetEvent<DocumentChangedEvent>().Publish(
                new DocumentChangedPayload()
                {
                    Document = sender.GetVariable<Document>("Document"),
                    IsDeleted = !e.Cancel,
                    IsCanceled = e.Cancel
                });
        }

        /// <summary>
        /// Asks the user for a path and saves the document through the print service. A success
        /// notification appears only when SaveInvoice returns true. A false result or a dismissed
        /// dialog ends without any message. An exception is logged and shown in an error dialog
        /// rather than a notification.
        /// </summary>
        public static void ExportPdf(this Document document)
        {
            var printService = GetPrintService();

            if (printService != null)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog();

                dialog.Filter = "PDF files|*.pdf|All files|*.*";
                dialog.AddExtension = true;

                // Suggests the document number as the file name, for example number INV-7 gives
                // INV-7.pdf.
                dialog.FileName = document.Number + ".pdf";

                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        if (printService.SaveInvoice(document, dialog.FileName))
                        {
                            // The translated text is used as a format string, with the chosen path
                            // as its only argument.
                            ShowNotification(string.Format(TranslationService.GetTranslation("Invoices.Documents.Print.Pdf.Success"), dialog.FileName), 
                                NotificationMessageType.Success);

                            return;
                        }
                    }
                    catch(Exception ex)
                    {
                        logger.Error(ex);

                        DocumentExtension.ShowDialog(ex.Message, TranslationService.GetTranslation("Invoices.Documents.Print.Error"),
                            MessageBoxButton.OK, DialogType.Error);
                    }
                }
            }
            else
            {
                logger.Warning("PrintService not registered.");

                ShowNotification(TranslationService.GetTranslation("Invoices.Documents.Print.Error.NoService"), NotificationMessageType.Error);
            }
        }
    }
}
