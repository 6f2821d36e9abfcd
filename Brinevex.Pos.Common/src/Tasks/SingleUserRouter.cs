/*
 * Takes DefaultTransition in single-user mode and Alternate otherwise, as set by ApplicationData.
 */
using Brinevex.Pos.Core;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    public class SingleUserRouter : Task
    {
        public override void Execute()
        {
            this.ChooseTransition(ApplicationData.Instance.IsSingleUser ? TransitionType.DefaultTransition : TransitionType.Alternate);
        }
    }
}
