/*
 * Runs every extension of type T, one after another, with each step possibly asynchronous.
 * Extensions whose ShouldExecute is false are skipped. Otherwise the task subscribes to Completed,
 * calls Execute, and advances only when Completed fires. ChooseTransition runs after the last
 * extension, or at once if there are none.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Defines workflow task that service all extensions of <typeparamref name="T"/> type.
    /// </summary>
    public abstract class WorklfowExtensionPluginsTaskBase<T> : BrinevexWorkflowTask where T : IWorkflowTaskExtension
    {
        /// <summary>
        /// Static, so it is shared by all tasks of the same T. It is filled from the container on
        /// first access and never re-resolved.
        /// </summary>
        static List<T> _extensions;
        static List<T> Extensions
        {
            get
            {
                if (_extensions == null)
                {
                    _extensions = BrinevexContainer.Resolve<ItemsLocator>().GetItems<T>().ToList();
                }

                return _extensions;
            }
        }

        /// <summary>
        /// Position of the running extension; Execute resets it to 0.
        /// </summary>
        int index;

        public override bool AcceptsBack => false;

        public override void Execute()
        {
            if (Extensions.Count > 0)
            {
                index = 0;

                RunNextExtensionOrContinue();

                return;
            }

            ChooseTransition();
        }

        void RunNextExtensionOrContinue()
        {
            if (index < Extensions.Count)
            {
                var extension = Extensions[index];

                if (extension.ShouldExecute(Context))
                {
                    // Subscribing before Execute catches a Completed raised synchronously inside
                    // Execute.
                    extension.Completed += OnOrderExtensionCompleted;

                    extension.Execute(Context);
                }
                else
                {
                    MoveToNextExtension();
                }
                return;
            }

            // With two extensions, this is reached once index reaches 2.
            ChooseTransition();
        }

        void OnOrderExtensionCompleted(object sender, EventArgs e)
        {
            (sender as IWorkflowTaskExtension).Completed -= OnOrderExtensionCompleted;

            MoveToNextExtension();
        }

        void MoveToNextExtension()
        {
            index++;

            RunNextExtensionOrContinue();
        }
    }
}
