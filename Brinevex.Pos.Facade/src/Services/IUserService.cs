using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Provides methods for User access.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <returns>User or null</returns>
        User Authenticate(string username, string password);

        /// <summary>
        /// Determines if use has security level for specified security key.
        /// </summary>
        /// <param name="user">User.</param>
        /// <param name="securityKey">Security key</param>
        bool IsAuthorized(User user, string securityKey);

        /// <summary>
        /// Sets the security level for specified security key.
        /// </summary>
        /// <param name="securityKey">Security key.</param>
        void SetSecurityLevel(SecurityKey securityKey);

        /// <summary>
        /// Gets security keys.
        /// </summary>
        /// <returns>Security keys.</returns>
        IEnumerable<SecurityKey> GetSecurityKeys();

        /// <summary>
        /// Gets security level for specified security key.
        /// </summary>
        /// <returns>Security level.</returns>
        int GetSecurityLevel(string securityKeyName);

        /// <summary>
        /// Save user model.
        /// </summary>
        /// <param name="user">User.</param>
        void Save(User user);

        /// <summary>
        /// Gets user by ID.
        /// </summary>
        /// <param name="id">User ID.</param>
        /// <returns>User or null</returns>
        User GetUserById(object id);

        /// <summary>
        /// Get all users.
        /// </summary>
        /// <returns>Users</returns>
        IEnumerable<User> GetUsers();

        /// <summary>
        /// Delete user.
        /// </summary>
        /// <param name="user">User.</param>
        void Delete(User user);

        /// <summary>
        /// Returns max access level that is currently stored in security keys.
        /// </summary>
        /// <returns>Maximal access level</returns>
        int GetMaxAccessLevel();
        /// <summary>
        /// Finds a user by e-mail.
        /// </summary>
        User GetUserByEmail(string email);
    }
}
