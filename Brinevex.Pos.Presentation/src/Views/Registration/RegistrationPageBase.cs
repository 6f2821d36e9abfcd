/*
 * Gives registration pages one shared RegistrationViewModel. The model is kept in the current
 * workflow context under "VIEW_MODEL": the first page creates and stores it, and later pages reuse
 * it, so state carries across pages.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.ViewModels.Registration;
using Brinevex.Workflow;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Registration
{
    public abstract class RegistrationPageBase : Page
    {
        protected WorkflowContext Context
        {
            get
            {
                // Resolved from the container on each access, so it always reflects the executor's
                // current context.
                return BrinevexContainer.Resolve<WorkflowExecutor>().Current;
            }
        }

        protected RegistrationViewModel ViewModel
        {
            get
            {
                return DataContext as RegistrationViewModel;
            }
        }

        public RegistrationPageBase()
        {
            // IsBusy is reset on every page that gets the shared model, including a reused one.
            if (DataContext == null)
            {
                DataContext = Context.GetVariable<RegistrationViewModel>("VIEW_MODEL") ?? InitViewModelAndStoreToContextVariable();
                ViewModel.IsBusy = false;

                // This virtual call runs before any derived constructor body, so overrides must
                // not rely on fields that constructor sets.
                OnDataContextLoaded();
            }
        }

        protected virtual void OnDataContextLoaded() { }

        private RegistrationViewModel InitViewModelAndStoreToContextVariable()
        {
            var vm = new RegistrationViewModel();
            Context.SetVariable("VIEW_MODEL", vm);

            return vm;
        }
    }
}
