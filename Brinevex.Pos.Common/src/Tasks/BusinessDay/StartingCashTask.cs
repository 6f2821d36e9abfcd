/*
 * Shows the starting cash view only when the feature is on, the session has no
 * StartingCashSetInSession flag and the register service reports no starting cash.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos.Common.Tasks.BusinessDay
{
    public class StartingCashTask : BrinevexViewTask
    {
        public override void Execute()
        {
            if (ApplicationData.Instance.IsStartingCashEnabled 
                && !Session.Get<bool>("StartingCashSetInSession") 
                && BrinevexContainer.Resolve<ICashRegisterService>()?.StartingCashExists() == false)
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
