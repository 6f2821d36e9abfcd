/*
 * Shows the void-reason view only when the application requires a void reason; otherwise it skips
 * the view and takes the default transition.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Common.Tasks
{
    public class AddVoidReasonTask : BrinevexViewTask
    {
        public override void Execute()
        {
            bool requireVoidReason = ApplicationData.Instance.RequireVoidReason;

            if (requireVoidReason)
            {
                base.Execute();
            }
            else
            {
                this.ChooseTransition();
            }
        }
    }
}
