/*
 * First task of a workflow: when debug logging is on, it logs the workflow's name, ID and each
 * context variable numbered from 1, then moves on through ChooseTransition.
 */
using Brinevex.Common.Logging;
using System.Reflection;
using System.Text;

namespace Brinevex.Workflow
{
    public sealed class StartTask : Task
    {
        readonly static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Execute()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Start workflow \"{0}\", Workflow ID: {1}", this.Context.Name, this.Context.ID));

                var vars = new StringBuilder(string.Format("Workflow variables ({0}):", this.Context.Variables.Count));

                // Numbers run from 1 to count for display, hence the i - 1 index into Variables.
                for (int i = 1, count = this.Context.Variables.Count; i <= count; i++)
                {
                    vars.Append(string.Format("\n\t{0}. {1}: {2}", i, this.Context.Variables[i - 1].Name, this.Context.Variables[i - 1].Value));
                }

                logger.Debug(vars.ToString());
            }

            this.ChooseTransition();
        }
    }
}
