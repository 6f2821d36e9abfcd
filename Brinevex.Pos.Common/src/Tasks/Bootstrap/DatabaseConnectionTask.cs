/*
 * Connects through the container's IConnectionService and discards the value Connect returns.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class DatabaseConnectionTask : Task
    {
        public override void Execute()
        {
            var connectionService = BrinevexContainer.Resolve<IConnectionService>();

            connectionService.Connect();
        }
    }
}
