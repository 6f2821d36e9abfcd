/*
 * Decides whether a document may be deleted by asking the stock service for an inventory-count
 * record tied to it, and any record blocks deletion. The verdict is reported only through the
 * Validated event.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Windows;

namespace Brinevex.Pos.Stock
{
    public class StockDateDocumentDeleteValidator : IDeleteDocumentValidator
    {
        public event EventHandler<DeleteDocumentValidationEventArgs> Validated;

        /// <summary>
        /// Resolved from the container on every read, with no cached instance; if it resolves to
        /// null, the ?. in Validate yields null and the document passes.
        /// </summary>
        private static IStockService StockService
        {
            get
            {
                return BrinevexContainer.Resolve<IStockService>();
            }
        }

        public void Initialize()
        {
        }

        public void Validate(Document document)
        {
            var lastInventoryDocument = StockService?.GetLastInventoryCount(document);

            if (lastInventoryDocument != null)
            {
                var message = string.Format(TranslationService.GetTranslation("Management.Documents.Document.StockDate.Invalid.Description"),
                                                lastInventoryDocument.Document.Number,
                                                lastInventoryDocument.Document.StockDate.ToString(StringFormatType.Date.GetStringFormat()));

                // BeginInvoke queues the publish on the UI dispatcher and returns at once, so
                // subscribers may see OnValidated(false) before the notification appears.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationMessageType.Info));
                }));

                OnValidated(false);

                return;
            }

            OnValidated(true);
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, and with no subscribers the result is
        /// dropped.
        /// </summary>
        private void OnValidated(bool isValid)
        {
            if (Validated != null)
                Validated(this, new DeleteDocumentValidationEventArgs(isValid));
        }
    }
}
