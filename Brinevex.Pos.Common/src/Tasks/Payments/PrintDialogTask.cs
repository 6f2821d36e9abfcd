/*
 * Shows the print-receipt view only when the setting enables that dialog and the order has items;
 * otherwise it skips ahead through the default transition.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Payments
{
    public class PrintDialogTask : BrinevexViewTask
    {
        public override void Execute()
        {
            if(ApplicationData.Instance.ShowPrintReceiptDialog && Order.HasItems)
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
