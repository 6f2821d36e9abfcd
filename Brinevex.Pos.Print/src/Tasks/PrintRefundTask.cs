using System.Linq;

namespace Brinevex.Pos.Print.Tasks
{
    public class PrintRefundTask : PrintTask
    {
        private const string SUCCESS_TRANSITION_NAME = "Success";
        private const string BACK_TRANSITION_NAME = "Back";

        public override void Execute()
        {
            var document = Context.GetVariable<Core.Models.Document>("Document");

            // Prints only if at least one item has a quantity other than zero, returned lines
            // included; Document must not be null.
            if (document.Items.Any(x => x.Quantity != 0))
            {
                PrintService.PrintRefund(document);
            }

            // With the receipt dialog enabled the workflow goes back to it instead of finishing.
            var transitionName = Core.ApplicationData.Instance.ShowPrintReceiptDialog ? BACK_TRANSITION_NAME : SUCCESS_TRANSITION_NAME;

            ChooseTransition(transitionName);
        }
    }
}
