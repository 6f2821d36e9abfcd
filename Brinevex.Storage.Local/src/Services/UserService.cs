using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using Brinevex.Common.Logging;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Storage.Local.Data;

namespace Brinevex.Storage.Local.Services
{
    public class UserService : LocalService, IUserService
    {
		private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private UserRepository userRepository = new UserRepository();
        /// <summary>
        /// Shared by all instances and loaded once on first use. SetSecurityLevel edits it in
        /// place, so every instance sees the new level. maxAccessLevel, by contrast, is per
        /// instance.
        /// </summary>
        private static Dictionary<string, int> _securityKeys;
        private int? maxAccessLevel;

        private Dictionary<string, int> SecurityKeys
        {
            get
            {
                if (_securityKeys == null)
                    _securityKeys = GetSecurityKeysDictionary();

                return _securityKeys;
            }
        }

        public UserService()
            : base()
        {
            InitializeRepositories();
        }

        public UserService (string dataFile) 
            : base(dataFile)
        {
            InitializeRepositories ();
        }

        /// <summary>
        /// Dictionary.Add throws if two security keys share a Name.
        /// </summary>
        private Dictionary<string, int> GetSecurityKeysDictionary()
        {
            Dictionary<string, int> dictionary = new Dictionary<string, int>();

            foreach (var item in GetSecurityKeys())
            {
                dictionary.Add(item.Name, item.Level);
            }

            return dictionary;
        }

        private void InitializeRepositories()
        {
            this.userRepository = base.InitializeRepository<UserRepository>();
        }

        /// <summary>
        /// Authenticate user with username and password
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public User Authenticate(string username, string password)
        {
            return userRepository.GetUser(password);
        }

        /// <summary>
        /// Get security keys with set levels
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SecurityKey> GetSecurityKeys()
        {
            return userRepository.GetSecurityKeys();
        }

        /// <summary>
        /// Check security level for key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetSecurityLevel(string name)
        {
            // A key with no stored level reports level 0.
            if (SecurityKeys.ContainsKey(name))
                return SecurityKeys[name];

            return 0;
        }

        /// <summary>
        /// Check if current user is authorized to perform security key
        /// </summary>
        /// <param name="securityKey"></param>
        /// <returns></returns>
        public bool IsAuthorized(User user, string securityKey)
        {
            // A null user is always refused. A key that is not in the dictionary is allowed for
            // every non-null user.
            if (user != null)
            {
                if (!SecurityKeys.ContainsKey(securityKey))
                {
                    return true;
                }

                // If user has access level of highest; always show/allow 
                if (!maxAccessLevel.HasValue)
                    GetMaxAccessLevel();

                // A user at the highest access level passes every key, whatever level the key
                // requires.
                if (user.AccessLevel == maxAccessLevel)
                    return true;

                // E.g. a key at level 3 admits users with access level 3 or higher.
                return SecurityKeys[securityKey] <= user.AccessLevel;
            }

            return false;
        }

        /// <summary>
        /// Save specified user
        /// </summary>
        /// <param name="user"></param>
        public void Save(User user)
        {
            // Insert
            if (user.Id == null)
            {
                userRepository.Insert(user);
            }
            else // Update
            {
                userRepository.Update(user);
            }

            // Recalculate max access level
            GetMaxAccessLevel();
        }

        /// <summary>
        /// Set new access level for security key
        /// </summary>
        /// <param name="securityKey"></param>
        public void SetSecurityLevel(SecurityKey securityKey)
        {
            // The database is written first; the cached level changes only if this call returns
            // without throwing.
            userRepository.SetSecurityLevel(securityKey);

            if (SecurityKeys.ContainsKey(securityKey.Name))
                SecurityKeys[securityKey.Name] = securityKey.Level;
            else
                SecurityKeys.Add(securityKey.Name, securityKey.Level);
        }

        /// <summary>
        /// Get user by specified id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User GetUserById(object id)
        {
            return userRepository.GetUserById(id);
        }

        /// <summary>
        /// Get all users
        /// </summary>
        /// <returns></returns>
        public IEnumerable<User> GetUsers()
        {
            return userRepository.All();
        }

        /// <summary>
        /// Delete specified user
        /// </summary>
        /// <param name="user"></param>
        public void Delete(User user)
        {
            try
            {
                userRepository.Delete(user.Id);
            }
            catch (SQLiteException sqlEx)
            {
                // Constraint failures surface as DataViolationException. Other SQLite errors are
                // rethrown without logging, and any other exception is logged and rethrown.
                if (sqlEx.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    throw new DataViolationException();
                }

                throw sqlEx;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Calculate max access level
        /// </summary>
        /// <returns></returns>
        public int GetMaxAccessLevel()
        {
            maxAccessLevel = userRepository.GetMaxAccessLevel();

            return maxAccessLevel.Value;
        }

        /// <summary>
        /// Get user by Email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public User GetUserByEmail(string email)
        {
            return userRepository.GetUserByEmail(email);
        }
    }
}
