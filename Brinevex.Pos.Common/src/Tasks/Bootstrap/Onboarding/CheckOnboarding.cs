/*
 * Decides at startup whether onboarding must run. Any status other than Completed starts the
 * Brinevex.Pos.Onboarding workflow, flagged as a first run only for NotCompleted. On that path
 * this task chooses no transition itself. When the onboarding context completes, its
 * Onboarding.Complete variable decides the status stored: Completed or Skipped. ApplicationData is
 * then saved.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Bootstrap.Onboarding
{
    public class CheckOnboarding : BootstrapTaskBase
    {
        private IApplicationService ApplicationService => BrinevexContainer.Resolve<IApplicationService>();

        public override void Execute()
        {
            var status = ApplicationService.GetOnboardingStatus();

            if (status != OnboardingStatus.Completed)
            {
                // Only NotCompleted counts as a first run; every other unfinished status starts
                // onboarding with FirstRun false.
                RunOnboardingWorkflow(status == OnboardingStatus.NotCompleted);
            }
            else
            {
                if (status != OnboardingStatus.Completed)
                {
                    UpdateOnboardingStatus(OnboardingStatus.Completed);
                }

                ChooseTransition();
            }
        }

        private void RunOnboardingWorkflow(bool isFirstRun)
        {
            var executor = WorkflowExecutor;

            var context = WorkflowManager.GetInstance("Brinevex.Pos.Onboarding");

            context.SetVariable("FirstRun", isFirstRun);

            // The session copy of the flag lets code outside the workflow context see it.
            Session.IsFirstRun = isFirstRun;

            // Subscribed before Execute, so a completion raised during Execute is not missed.
            context.Completed += OnOnboardingCompleted;

            // Execute workflow
            executor.Execute(new WorkflowExecutorPayload(context));
        }

        private void OnOnboardingCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
        {
            // The handler removes itself, so each onboarding run updates the status once.
            sender.Completed -= OnOnboardingCompleted;

            var onboardingCompleted = sender.GetVariable<bool>("Onboarding.Complete");

            // Onboarding.Complete true stores Completed; false stores Skipped.
            UpdateOnboardingStatus(onboardingCompleted ? OnboardingStatus.Completed : OnboardingStatus.Skipped);

            ApplicationData.Instance.Save();
        }

        private void UpdateOnboardingStatus(OnboardingStatus status)
        {
            // Stored under Application.OnboardingStatus as the enum's numeric value in text form.
            ApplicationService.AddProperty(new ApplicationProperty("Application.OnboardingStatus", ((int)status).ToString()));
        }

        private static WorkflowExecutor WorkflowExecutor => BrinevexContainer.Resolve<WorkflowExecutor>();

        public override string Message => TranslationService.GetTranslation("Bootstrap.Onboarding");

    }
}
