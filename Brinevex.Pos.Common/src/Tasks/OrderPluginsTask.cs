/*
 * Runs the order workflow extensions in turn, skipping any whose ShouldExecute declines, and then
 * takes the default transition. An extension that runs advances the chain only by raising
 * Completed, so it may finish later than Execute.
 */
using Brinevex.Modularity.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
	public class OrderPluginsTask : BrinevexWorkflowTask
	{
		private int index;

		public override bool AcceptsBack => false;

        /// <summary>
        /// Static, so the extensions are located once and shared by all task instances.
        /// </summary>
        private static List<IOrderWorkflowExtension> _extensions;
        public static List<IOrderWorkflowExtension> Extensions
        {
            get {
                if (_extensions == null)
                {
                    _extensions = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IOrderWorkflowExtension>().ToList();
                }

                return _extensions;
            }
        }

		public override void Execute()
		{
			if (Extensions.Count > 0)
			{
				index = 0;
                RunNextExtensionOrContinue();
			}
            else
            {
                ChooseTransition();
            }
		}

        /// <summary>
        /// Example with three extensions where the second declines: index 0 runs and completes,
        /// index 1 is skipped at once, and index 2 runs and completes. Index 3 then equals the
        /// count, so the transition is taken.
        /// </summary>
        private void RunNextExtensionOrContinue()
        {
            if (index < Extensions.Count)
            {
                var ext = Extensions[index];

                if (ext.ShouldExecute(Context))
                {
                    ext.Completed += OnOrderExtensionCompleted;
                    ext.Execute(Context);
                }
                else
                {
                    MoveToNextExtension();
                }
            }
            else
            {
                ChooseTransition();
            }
        }

		/// <summary>
		/// Detaching first keeps the shared extension instance from calling this task again on a
		/// later run.
		/// </summary>
		private void OnOrderExtensionCompleted(object sender, OrderExtensionCompletedEventArgs e)
		{
            ((IOrderWorkflowExtension)sender).Completed -= OnOrderExtensionCompleted;
            
            MoveToNextExtension();
		}

        private void MoveToNextExtension()
        {
            index++;

            RunNextExtensionOrContinue();
        }
	}
}
