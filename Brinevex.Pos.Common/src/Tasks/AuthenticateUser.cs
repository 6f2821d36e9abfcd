using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Authenticates the password entered on the login page for another user than the signed-in
    /// one, who stays: the user goes into the workflow's "User" variable.
    /// </summary>
    public class AuthenticateUser : ValidateLogin
    {
        protected override void OnAuthenticated(User user)
        {
            Context.SetVariable(Constants.USER_VARIABLE_KEY, user);
        }
    }
}
