/*
 * A singleton front for user operations. Each call goes straight to the IUserService from the
 * container, so callers never touch the container. Authorization is checked either for a given
 * user or for the user stored in the session.
 */
namespace Brinevex.Pos.Facade
{
    using Core;
    using Core.Models;
    using Services;
    using System.Collections.Generic;
    using Brinevex.Modularity.Infrastructure;

    public class UserFacade : Singleton<UserFacade>
    {
        /// <summary>
        /// The container is asked on every access, because an expression-bodied property runs each
        /// time. Each call is served by whatever the container holds at that moment.
        /// </summary>
        private IUserService Service => BrinevexContainer.Resolve<IUserService>();

        public User Authenticate(string username, string password)
        {
            return Service.Authenticate(username, password);
        }

        /// <summary>
        /// Whether the user signed in to this session holds the security key.
        /// </summary>
        public bool IsAuthorized(string securityKey)
        {
            // Passes whatever Session.Get returns for the current user to the overload below,
            // which leaves the decision to the service.
            return IsAuthorized(Session.Get<User>(), securityKey);
        }

        public bool IsAuthorized(User user, string securityKey)
        {
            return Service.IsAuthorized(user, securityKey);
        }

        public int GetMaxAccessLevel()
        {
            return Service.GetMaxAccessLevel();
        }

        public int GetSecurityLevel(string securityKeyName)
        {
            return Service.GetSecurityLevel(securityKeyName);
        }

        public void SetSecurityLevel(SecurityKey securityKey)
        {
            Service.SetSecurityLevel(securityKey);
        }

        public void Save(User user)
        {
            Service.Save(user);
        }

        public void Delete(User user)
        {
            Service.Delete(user);
        }

        public IEnumerable<User> GetUsers()
        {
            return Service.GetUsers();
        }

        public User GetUserById(object id)
        {
            return Service.GetUserById(id);
        }

        public User GetUserByEmail(string email)
        {
            return Service.GetUserByEmail(email);
        }
    }
}
