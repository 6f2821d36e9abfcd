using System;
using Brinevex.Pos.Core;
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.EInvoice.Ksa
{
    /// <summary>
    /// Security plugin for securing delete invoice command.
    /// </summary>
    /// <remarks>
    /// If e-invoice module is enabled, no user is able to delete fiscalized invoice.
    /// </remarks>
    [MinVersion("1.39.0.0")]
    public class DocumentDeleteValidator : IDeleteDocumentValidator
    {
        /// <inheritdoc />
        public event EventHandler<DeleteDocumentValidationEventArgs> Validated;

        /// <inheritdoc />
        public void Initialize()
        {

        }

        /// <inheritdoc />
        public void Validate(Core.Models.Document document)
        {
            // A null document or type falls through to allowed.
            if (EInvoiceModule.SALES_DOCUMENT_TYPE_CODE.Equals(document?.DocumentType?.Code) || EInvoiceModule.REFUND_DOCUMENT_TYPE_CODE.Equals(document?.DocumentType?.Code))
            {
                // The error notification is queued on the UI dispatcher and shows later. The
                // refusal below is still raised synchronously.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EventAggregator.Instance.GetEvent<Common.Events.NotificationEvent>().Publish(new Core.Models.Notification(Brinevex.Common.Text.TranslationService.GetTranslation("EInvoice.Security.Delete.NotAllowed"), Core.NotificationMessageType.Error));
                }));

                Validated?.Invoke(this, new DeleteDocumentValidationEventArgs(false));
            }
            else
            {
                Validated?.Invoke(this, new DeleteDocumentValidationEventArgs(true));
            }
        }
    }
}
