/*
 * Closes the cash register through ICashRegisterService. It then publishes a business-day-closed
 * notification and a DayClosedEvent that carries the Z report together with the business day.
 * Afterwards it moves to the next transition.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.BusinessDay
{
    public class CloseDay : Task
    {
        public override void Execute()
        {
            // Read before CloseRegister runs, and this same value is sent in DayClosedEvent.
            var businessDay = Session.BusinessDay;

            // Close the cash register
            var zReport = BrinevexContainer.Resolve<ICashRegisterService>().CloseRegister();

            // Show successful close message
            EventAggregator.Instance
                .GetEvent<NotificationEvent>()
                .Publish(new Notification(TranslationService.GetTranslation("Closing.BusinessDay.Closed"), NotificationMessageType.Info));

            // Send event
            EventAggregator.Instance.GetEvent<DayClosedEvent>().Publish(new DayCloseEvenPayload(zReport, businessDay));

            ChooseTransition();
        }
    }
}
