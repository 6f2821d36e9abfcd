/*
 * Base class for print tasks. These tasks refuse going back, and PrintService resolves the print
 * service from the container anew on each access.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Tasks;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Print.Tasks
{
    public abstract class PrintTask : BrinevexWorkflowTask
    {
        public override bool AcceptsBack => false;

        public IPrintService PrintService
        {
            get
            {
                return BrinevexContainer.Resolve<IPrintService>();
            }
        }
    }
}
