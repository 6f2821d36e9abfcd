/*
 * Clocks out the users listed in the context's ShiftReports through OrderFacade, passing their
 * user ids. It then confirms the result. The ClockOut option shows an info dialog naming the
 * session user. Any other option publishes an informational shift-closed notification. The
 * workflow always moves on to the next transition.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks.BusinessDay
{
    public class ClockUsersOut : Task
    {
        public override void Execute()
        {
            var shiftReports = Context.GetVariable<IEnumerable<ShiftReport>>("ShiftReports");

            // A null or empty report list skips the ClockOut call but still shows the
            // confirmation.
            if(shiftReports != null && shiftReports.Any())
            {
                // Clock IN and OUT all items
                Singleton<OrderFacade>.Instance.ClockOut(shiftReports.Select(x => x.User.Id));
            }

            if (Context.GetVariable<CloseDayOption>("ClosingDayOption") == CloseDayOption.ClockOut)
            {
                // The session user's full name is formatted into the translated
                // Closing.User.Completed text.
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(
                    string.Format(TranslationService.GetTranslation("Closing.User.Completed"), Session.Get<User>().FullName),
                    TranslationService.GetTranslation("Closing.User"),
                    System.Windows.MessageBoxButton.OK,
                    DialogType.Info);
            }
            else
            {
                EventAggregator.Instance.GetEvent<NotificationEvent>()
                   .Publish(new Notification(TranslationService.GetTranslation("Closing.Shift.Closed"), NotificationMessageType.Info));
            }

            ChooseTransition();
        }
    }
}
