/*
 * Runs the registration sub-workflow only when at least one licensed product is installed.
 * Otherwise it skips the sub-workflow with a plain ChooseTransition().
 */
using Brinevex.Pos.Common.Helpers;
using Brinevex.Realm.Client;
using Brinevex.Realm.Models;
using Brinevex.Workflow;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks.Registration
{
    public class RegistrationWorkflowRunner : WorkflowRunner
    {
        public override void Execute()
        {
            if (LicenseHelper.GetInstalledLicensedProducts().Any())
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
