/*
 * Makes sure a cash register is available before startup continues. If OrderFacade reports none, a
 * selection dialog is shown through IDialogService. Any register picked there is registered in the
 * container. A dialog result other than true exits the workflow. Any exception is logged, stored
 * with SetError and also exits.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common.Views;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using System;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class CashRegisterLoader : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Message => TranslationService.GetTranslation("Bootstrap.Load.CashRegister");

        public override void Execute()
        {
            try
            {
                logger.Debug("Loading cash register");

                // A program that runs on no register yet lets the user choose one of the
                // registers; closing the choice ends the start.
                if (Singleton<OrderFacade>.Instance.GetCashRegister() == null)
                {
                    var selection = BrinevexContainer.GetInstance<ICashRegisterSelection>();

                    // Registration happens on the Selected event, independent of the dialog's
                    // later result.
                    selection.Selected += (sender, e) => BrinevexContainer.Register(e.CashRegister);

                    // Both false and null, for example a dialog closed without a choice, count as
                    // cancel.
                    if (BrinevexContainer.Resolve<IDialogService>().ShowDialog(selection) != true)
                    {
                        ChooseTransition(Workflow.TransitionType.Exit);
                        return;
                    }
                }

                ChooseTransition();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The exception is stored in the context and raised through Error before the
                // workflow exits.
                SetError(ex);

                ChooseTransition(Workflow.TransitionType.Exit);
            }
        }
    }
}
