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
        /// The current workflow's "VIEW_MODEL" when it is a T; otherwise a new T stored there, so
        /// that the pages of one workflow share it.
        /// </summary>
        protected static T GetCurrent<T>() where T : WorkflowViewModel, new()
        {
            var context = BrinevexContainer.Resolve<WorkflowExecutor>().Current;

            if (context?.GetVariable(Constants.VIEW_MODEL_VARIABLE_KEY) is T viewModel)
            {
                return viewModel;
            }

            viewModel = new T();
            context?.SetVariable(Constants.VIEW_MODEL_VARIABLE_KEY, viewModel);

            return viewModel;
        }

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
