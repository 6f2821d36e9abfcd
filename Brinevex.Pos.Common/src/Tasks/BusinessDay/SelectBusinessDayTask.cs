/*
 * Shows the business day selection view only when ApplicationData enables it; otherwise it moves
 * straight to the next transition.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Tasks.BusinessDay
{
    public class SelectBusinessDayTask : BrinevexViewTask
    {
        public override void Execute()
        {
            if (ApplicationData.Instance.IsBusinessDaySelectionEnabled)
            {
                base.Execute();
            }
            else
            {
                ChooseTransition();
            }
        }
    }
}
