using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// The authorization workflow's check: the user whose password was entered is handed to
    /// SecurityService as "User" and to the authorized action (a void) as the session's
    /// "AUTH_USER", which SecurityService removes once that action has run.
    /// </summary>
    public class AuthorizeUser : AuthenticateUser
    {
        protected override void OnAuthenticated(User user)
        {
            base.OnAuthenticated(user);

            Session.Set(Constants.AUTHORIZED_USER, user);
        }
    }
}
