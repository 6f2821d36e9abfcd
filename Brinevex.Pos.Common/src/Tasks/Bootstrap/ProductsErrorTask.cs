/*
 * A view task that shows its view through the base class and refuses back navigation.
 */
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class ProductsErrorTask : BrinevexViewTask
    {
        public override bool AcceptsBack => false;

        public override void Execute()
        {
            base.Execute();
        }
    }
}
