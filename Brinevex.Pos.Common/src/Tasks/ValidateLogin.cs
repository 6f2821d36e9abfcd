/*
 * Checks the "Username" and "Password" variables through the user facade. On success it clears the
 * error message, signs the user in and moves forward; on failure it sets a translated error
 * message and reverts.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks
{
    public class ValidateLogin : Task
    {
        public override void Execute()
        {
            string username = Context.GetVariable<string>("Username");
            string password = Context.GetVariable<string>("Password");

            var user = Singleton<UserFacade>.Instance.Authenticate(username, password);

            if (user != null)
            {
                Context.SetVariable("ErrorMessage", null);

                OnAuthenticated(user);

                ChooseTransition(TransitionType.Forward);
            }
            else
            {
                Context.SetVariable("ErrorMessage", TranslationService.GetTranslation("Login.Error"));

                ChooseTransition(TransitionType.Revert);
            }
        }

        /// <summary>
        /// The user signs in: the session's user.
        /// </summary>
        protected virtual void OnAuthenticated(User user)
        {
            // Later tasks read this user back through Session.Get<User>(). Subclasses can override
            // OnAuthenticated to change what sign-in does.
            Session.Set(user);
        }
    }
}
