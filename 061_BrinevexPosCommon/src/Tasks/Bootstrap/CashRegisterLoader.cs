using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using System;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    /// <summary>
    /// Loads the cash register during startup; any failure records the error and exits the
    /// workflow.
    /// </summary>
    public class CashRegisterLoader : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Message => TranslationService.GetTranslation("Bootstrap.Load.CashRegister");

        public override void Execute()
        {
            try
            {
                logger.Debug("Loading cash register");
                Singleton<OrderFacade>.Instance.GetCashRegister();

                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                SetError(ex);

                ChooseTransition(Workflow.TransitionType.Exit);
            }
        }
    }
}
