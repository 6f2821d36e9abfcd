/*
 * Document workflow step that asks the stock service for a last inventory count for the current
 * document. If one exists, it shows an error naming that inventory's document number and stock
 * date and sends the workflow back. Otherwise, including when no stock service resolves, it
 * continues forward.
 */
using System.Windows;

using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class ValidateStockDateTask : DocumentTaskBase
    {
        /// <summary>
        /// Resolved from the container on every access, so the null check and the later call each
        /// resolve again.
        /// </summary>
        private static IStockService StockService { get { return BrinevexContainer.Resolve<IStockService>(); } }

        public override void Execute()
        {
            if (StockService != null)
            {
                var invenotry = StockService.GetLastInventoryCount(Document);

                if (invenotry != null)
                {
                    var message = string.Format(TranslationService.GetTranslation("Management.Documents.Document.StockDate.Invalid.Description"),
                        invenotry.Document.Number,
                        invenotry.Document.StockDate.ToString(StringFormatType.DateTimeShort.GetStringFormat()));

                    // BeginInvoke queues the notification on the UI dispatcher, so the transition
                    // below does not wait for it to be shown.
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationMessageType.Error));
                    }));

                    ChooseTransition(TransitionType.Back);
                }
                else
                {
                    ChooseTransition();
                }
            }
            else
            {
                ChooseTransition();
            }
        }
    }
}
