using Brinevex.Common.Logging;
using Brinevex.Data.Exceptions;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using Brinevex.Networking.Data;

namespace Brinevex.Networking.Services
{
    /// <summary>
    /// User service.
    /// </summary>
    public class UserService : IUserService
    {
        #region Private members

        private UserRepository userRepository = new UserRepository();

        private static readonly ILogger logger = LoggerFactory.GetLogger<UserService>();

        /// <summary>
        /// The static cache is shared by every UserService instance and loaded on first access.
        /// Only SetSecurityLevel updates it afterwards, so key changes made by other processes are
        /// not seen here.
        /// </summary>
        static Dictionary<string, int> _securityKeys;

        Dictionary<string, int> SecurityKeys
        {
            get
            {
                if(_securityKeys == null)
                {
                    _securityKeys = GetSecurityKeysDictionary();
                }

                return _securityKeys;
            }
        }

        /// <summary>
        /// This is per instance. IsAuthorized loads it on first use, and Save refreshes it.
        /// </summary>
        private int? maxAccessLevel = null;

        private Dictionary<string, int> GetSecurityKeysDictionary()
        {
            var result = new Dictionary<string, int>();

            foreach (var key in GetSecurityKeys())
            {
                // Dictionary.Add throws if two keys share a Name.
                result.Add(key.Name, key.Level);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Authenticates given user.
        /// </summary>
        /// <param name="username">User email.</param>
        /// <param name="password">User password.</param>
        /// <returns>
        /// User instance if user has been successfuly logged in, otherwise null.
        /// </returns>
        public User Authenticate(string username, string password)
        {
            return this.userRepository.GetUser(password);
        }

        /// <summary>
        /// Gets list of user security keys.
        /// </summary>
        /// <returns>
        /// List of security keys.
        /// </returns>
        public IEnumerable<SecurityKey> GetSecurityKeys()
        {
            return this.userRepository.GetSecurityKeys();
        }

        /// <summary>
        /// Gets given security key access level value.
        /// Smaller value means higher level.
        /// </summary>
        /// <param name="name">User security key value.</param>
        /// <returns>
        /// 0 if key is not defined in the system.
        /// </returns>
        public int GetSecurityLevel(string name)
        {
            // A missing key yields 0, not an exception.
            if (SecurityKeys.ContainsKey(name))
                return SecurityKeys[name];
            return 0;
        }

        /// <summary>
        /// Authorizes given user by given security key value.
        /// </summary>
        /// <param name="user">User instance.</param>
        /// <param name="securityKey">Security key name.</param>
        /// <returns>
        /// True if user is authorized against given key, or the key is not defined on the system; false if user does not have access.
        /// </returns>
        public bool IsAuthorized(User user, string securityKey)
        {
            // Make sure user is not null
            if (user != null)
            {
                // Do not throw exception if given key is not defined
                // ... simply return true
                if (!SecurityKeys.ContainsKey(securityKey))
                    return true;

                // Access level required for this action is the same or higher than user's
                // ... allow access

                if (this.maxAccessLevel == null)
                {
                    GetMaxAccessLevel();
                }

                // A user at the highest access level passes every defined key, whatever that key's
                // level.
                if (user.AccessLevel == maxAccessLevel)
                    return true;

                // Access is granted when the key's level is at most the user's AccessLevel.
                // Example: for a user at level 5, a key at level 3 is allowed and a key at level 7
                // is denied.
                return (SecurityKeys[securityKey] > user.AccessLevel) ? false : true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saves given user.
        /// </summary>
        /// <param name="user">User instance.</param>
        public void Save(User user)
        {
            if (user.Id == null)
            {
                this.userRepository.Insert(user);
            }
            else
            {
                this.userRepository.Update(user);
            }

            // Get a new max access level
            GetMaxAccessLevel();
        }

        /// <summary>
        /// Sets user security levekl.
        /// </summary>
        /// <param name="securityKey">User security level.</param>
        public void SetSecurityLevel(SecurityKey securityKey)
        {
            // Update/insert the key
            this.userRepository.SetSecurityLevel(securityKey);

            // Update cache
            if (SecurityKeys.ContainsKey(securityKey.Name))
            {
                // The cache is changed only after the repository call returns, so if the write
                // throws, the cache keeps its old value.
                SecurityKeys[securityKey.Name] = securityKey.Level;
            }
            else
            {
                SecurityKeys.Add(securityKey.Name, securityKey.Level);
            }

        }

        /// <summary>
        /// Gets user by the given id.
        /// </summary>
        /// <param name="id">User unique identifier.</param>
        /// <returns>User instance</returns>
        public User GetUserById(object id)
        {
            return this.userRepository.GetUserById(id);
        }

        public IEnumerable<User> GetUsers()
        {
            return userRepository.All();
        }

        public void Delete(User user)
        {
            try
            {
                userRepository.Delete(user.Id);
            }
            catch (DataConstraintException ex)
            {
                // Constraint failures, such as a user still referenced elsewhere, reach callers as
                // DataViolationException.
                throw new DataViolationException(ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
        }

        public int GetMaxAccessLevel()
        {
            this.maxAccessLevel = userRepository.GetMaxAccessLevel();

            return this.maxAccessLevel.Value;
        }

        public User GetUserByEmail(string email)
        {
            return userRepository.GetUserByEmail(email);
        }
    }
}
