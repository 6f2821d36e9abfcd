/*
 * Starts the API check-in on a background worker thread when an IApiService resolves. The workflow
 * then moves on at once, without waiting for the check-in to finish, and it moves on even when no
 * service resolves.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System.ComponentModel;

namespace Brinevex.Pos.Common.Tasks
{
    public class CheckInTask : Task
    {
        public override void Execute()
        {
            var apiService = BrinevexContainer.Resolve<IApiService>();

            if (apiService != null)
            {
                using (var worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) => { apiService.CheckIn(); };

                    worker.RunWorkerAsync();
                }
            }

            ChooseTransition();
        }
    }
}
