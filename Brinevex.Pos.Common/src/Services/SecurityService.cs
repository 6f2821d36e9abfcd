/*
 * Checks whether a user may perform a secured action by running the Brinevex.Pos.Authorization
 * workflow with the requested security key. Authorize keeps the payload in a field, seeds the
 * workflow context and subscribes to the executor's completion before starting it. The completion
 * handler unsubscribes and reads User and SecurityKey back from the context. It asks UserFacade
 * for the verdict, may run the executor's current task again and may show an access-denied notice.
 * Finally it raises AuthorizationCompleted and removes the authorized user from the session.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using Brinevex.Common.Text;
using System.Reflection;
using Brinevex.Workflow;
using Brinevex.Pos.Common.Events;

namespace Brinevex.Pos.Common.Services
{
    public class SecurityService : ISecurityService
    {
        /// <summary>
        /// Payload of the latest Authorize call, read by the completion handler for its return
        /// flags and messages; a second call made before completion replaces it.
        /// </summary>
        private AuthorizationPayload authPayload;

        public event EventHandler<AuthorizationEventArgs> AuthorizationCompleted;

        /// <summary>
        /// Resolved from the container on every access rather than stored.
        /// </summary>
        private WorkflowExecutor Executor => BrinevexContainer.Resolve<WorkflowExecutor>();

        public void Authorize(AuthorizationPayload payload)
        {
            RunAuthWorkflow(payload);
        }

        private void RunAuthWorkflow(AuthorizationPayload payload)
        {
            authPayload = payload;

            var context = WorkflowManager.GetInstance("Brinevex.Pos.Authorization");

            // The completion handler reads SecurityKey back from the context, so the key that is
            // checked is the one the workflow ends with.
            context.SetVariable("SecurityKey", payload.SecurityKey);

            // Title is left unset for a null or empty value.
            if (!String.IsNullOrEmpty(payload.Title))
            {
                context.SetVariable("Title", payload.Title);
            }

            // Subscribing before Execute means a completion raised during Execute itself still
            // reaches the handler.
            Executor.WorkflowExecutionCompleted += OnExecutorWorkflowExecutionCompleted;

            Executor.Execute(new WorkflowExecutorPayload(context) { AutoTransition = false });
        }

        private void OnExecutorWorkflowExecutionCompleted(object sender, WorkflowExecutorEventArgs e)
        {
            // The handler removes itself first, so one Authorize call gets exactly one completion.
            Executor.WorkflowExecutionCompleted -= OnExecutorWorkflowExecutionCompleted;

            User user = null;
            bool isAuthorized = false;

            // A canceled workflow leaves user null and isAuthorized false, and only the
            // ReturnToPreviousTaskOnFailure flag is honoured.
            if (!e.WorkflowContext.IsCanceled)
            {
                user = e.WorkflowContext.GetVariable<User>("User");

                // When the workflow finishes without a User, the result is unauthorized, but no
                // task is run again and no access-denied notice is shown.
                if (user != null)
                {
                    var securityKey = e.WorkflowContext.GetVariable<string>("SecurityKey");

                    isAuthorized = Singleton<UserFacade>.Instance.IsAuthorized(user, securityKey);

                    if (!isAuthorized)
                    {
                        // Denied: the current task is run again first when the payload asks for
                        // it, and the denial notice follows.
                        if (authPayload.ReturnToPreviousTaskOnFailure)
                        {
                            Executor.ExecuteCurrentTask(false);
                        }

                        NotifyAccessDenied();
                    }
                    else
                    {
                        if (authPayload.ReturnToPreviousTaskOnSuccess)
                        {
                            Executor.ExecuteCurrentTask(false);
                        }
                    }
                }
            }
            else
            {
                if (authPayload.ReturnToPreviousTaskOnFailure)
                {
                    Executor.ExecuteCurrentTask(false);
                }
            }

            // Raised on every path, including cancel, so listeners can receive a null user with
            // IsAuthorized false.
            AuthorizationCompleted?.Invoke(this, new AuthorizationEventArgs(user) { IsAuthorized = isAuthorized });

            // The authorized user is credited only for the action run on this completion, not for
            // a later one that asked no authorization.
            Session.Remove(Constants.AUTHORIZED_USER);
        }

        /// <summary>
        /// Notification is tested flag by flag, so a payload with both Dialog and ToastMessage gets
        /// both notices. UnauthorizedMessage falls back to the translated
        /// Security.AccessDenied.Info text in both.
        /// </summary>
        private void NotifyAccessDenied()
        {
            if (authPayload.Notification.HasFlag(AuthorizationPayload.ErrorNotification.Dialog))
            {
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(authPayload.UnauthorizedMessage ?? TranslationService.GetTranslation("Security.AccessDenied.Info"), TranslationService.GetTranslation("Security.AccessDenied"), System.Windows.MessageBoxButton.OK, DialogType.Error);
            }

            if (authPayload.Notification.HasFlag(AuthorizationPayload.ErrorNotification.ToastMessage))
            {
                // The toast puts the translated title and the message on two lines separated by a
                // newline.
                EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification($"{TranslationService.GetTranslation("Security.AccessDenied")}\n{ authPayload.UnauthorizedMessage ?? TranslationService.GetTranslation("Security.AccessDenied.Info")}", NotificationMessageType.Critical));
            }
        }
    }
}
