/*
 * As a bootstrap step, shows the welcome message when a customer display service resolves and is
 * enabled. It passes an optional wait time read from the task's "WaitTime" variable. Errors are
 * logged, and the workflow moves on afterwards.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;
using System;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks
{
    public class DisplayWelcomeMessage : BootstrapTaskBase
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string WAIT_TIME_VARIABLE_NAME = "WaitTime";

        public override string Message
        {
            get { return TranslationService.GetTranslation("Bootstrap.CustomerDisplay"); }
        }

        public override void Execute()
        {
            var service = BrinevexContainer.Resolve<ICustomerDisplayService>();

            if (service != null && service.IsEnabled)
            {
                int waitTime = 0;

                try
                {
                    // The variable name must match exactly, including case. A null, empty or
                    // non-numeric value leaves waitTime at 0, because TryParse sets its output to
                    // 0 when it fails.
                    if (Variables.Any(x => x.Name.Equals(WAIT_TIME_VARIABLE_NAME)))
                    {
                        int.TryParse(GetVariable<string>(WAIT_TIME_VARIABLE_NAME), out waitTime);
                    }

                    service.DisplayWelcomeMessage(waitTime);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            ChooseTransition();
        }
    }
}
