/*
 * Prints an estimate of Order if a print service resolves, then continues the workflow.
 */
namespace Brinevex.Pos.Print.Tasks
{
    public class PrintEstimate : PrintTask
    {
        public override void Execute()
        {
            if (PrintService != null)
            {
                PrintService.PrintEstimate(Order);
            }

            ChooseTransition();
        }
    }
}
