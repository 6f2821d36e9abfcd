using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of a workflow screen: it moves the running workflow's current task on.
    /// </summary>
    public abstract class WorkflowViewModel : ViewModelBase
    {
        public WorkflowExecutor Executor => BrinevexContainer.Resolve<WorkflowExecutor>();

        /// <summary>
        /// Takes the named transition of the current task, or its default route when the name is
        /// null or empty.
        /// </summary>
        public void OnContinue(string transitionName = null)
        {
            Executor.CurrentTask.ChooseTransition(transitionName);
        }

        /// <summary>
        /// Leaves the workflow through the current task's "Cancel" transition.
        /// </summary>
        public void OnAbort()
        {
            Executor.CurrentTask.ChooseTransition("Cancel");
        }

        /// <summary>
        /// The session's business day.
        /// </summary>
        public virtual DateTime BusinessDay
        {
            get => Session.BusinessDay;
            set
            {
                Session.BusinessDay = value;
                OnPropertyChanged(nameof(BusinessDay));
            }
        }
    }
}
