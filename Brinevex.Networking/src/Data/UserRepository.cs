/*
 * Manages user accounts and security keys. INSERT_USER and UPDATE_USER hash passwords with
 * PWDENCRYPT, and the lookup and validation queries compare against the stored hash with
 * PWDCOMPARE. Before a password is stored, ValidatePassword rejects one that already matches
 * another user's. This keeps the password-only lookup in GetUser from matching more than one
 * account. Security keys are replaced by name with a delete followed by an insert.
 */
using Brinevex.Data;
using Brinevex.Networking.Data.RowMappers;
using Brinevex.Pos.Core.Exceptions;
using System;
using System.Collections.Generic;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Networking.Data
{
    public class UserRepository : EntityRepository<User>
    {
        #region Static members

        private static readonly string GET_ALL_USERS = "SELECT Id, FirstName, LastName, AccessLevel, IsEnabled, Email FROM [User]";
        /// <summary>
        /// Only enabled users can be found by password. PWDCOMPARE checks the plain value against
        /// the stored hash.
        /// </summary>
        private static readonly string GET_BY_PASSWORD = GET_ALL_USERS + " WHERE IsEnabled=1 AND PWDCOMPARE(@Password, Password)=1";
        private static readonly string GET_BY_ID = GET_ALL_USERS + " WHERE Id = @id";
        private static readonly string GET_BY_EMAIL = GET_ALL_USERS + " WHERE Email = @email";
        private static readonly string SELECT_SECURITY_KEYS = "SELECT Name, Level FROM SecurityKey";
        private static readonly string DELETE_SECURITY_KEY = "DELETE FROM SecurityKey WHERE Name=@Name";
        private static readonly string INSERT_SECURITY_KEY = "INSERT INTO SecurityKey (Name, Level) VALUES (@Name, @Level)";
        private static readonly string INSERT_USER = "INSERT INTO [User] (FirstName, Lastname, AccessLevel, Password, IsEnabled, Email) OUTPUT INSERTED.[Id] VALUES (@FirstName, @Lastname, @AccessLevel, PWDENCRYPT(@Password), @IsEnabled, @Email)";
        private static readonly string UPDATE_USER = "UPDATE [User] SET FirstName=@FirstName, Lastname=@Lastname, IsEnabled=@IsEnabled, Email=@Email, AccessLevel=@AccessLevel, Password = CASE WHEN @Password IS NULL THEN Password ELSE PWDENCRYPT(@Password) END WHERE Id=@Id";
        private static readonly string GET_MAX_ACCESS_LEVEL = "SELECT MAX(AccessLevel) FROM [User]";
        private static readonly string VALIDATE_PASSWORD = "SELECT Id FROM [User] WHERE Id <> @Id AND PWDCOMPARE(@Password, Password)=1";

        private static readonly UserRowMapper userRowMapper = new UserRowMapper();

        #endregion

        private void ValidatePassword(object userId, string password)
        {
            // A non-null result is a clash and raises InvalidPasswordException. The check runs
            // before any write, so nothing is stored for a rejected password.
            if (Get<object>(VALIDATE_PASSWORD,
                                        new QueryParameter("Id", userId),
                                        new QueryParameter("Password", password)) != null)
            {
                throw new InvalidPasswordException();
            }
        }

        public override IEnumerable<User> All()
        {
            return GetList(GET_ALL_USERS, userRowMapper);
        }

        public override bool Insert(User user)
        {
            var result = 0;

            // The new user has no key yet, so Id 0 is passed and the check compares against every
            // existing user whose Id is not 0.
            var userId = 0;

            ValidatePassword(userId, user.Password);

            result = Get<int>(INSERT_USER, new QueryParameter("FirstName", user.FirstName),
                                           new QueryParameter("LastName", user.LastName),
                                           new QueryParameter("AccessLevel", user.AccessLevel),
                                           new QueryParameter("Password", user.Password),
                                           new QueryParameter("IsEnabled", user.IsEnabled),
                                           new QueryParameter("Email", user.Email));

            // The returned key is stored even when it is not positive. Only the return value
            // reports success.
            user.Id = result;

            return result > 0;
        }

        public User GetUser(string password)
        {
            return Get(GET_BY_PASSWORD, QueryParameter.Single("Password", password), userRowMapper);
        }

        public IEnumerable<SecurityKey> GetSecurityKeys()
        {
            return GetEntities<SecurityKey>(SELECT_SECURITY_KEYS);
        }

        public void SetSecurityLevel(SecurityKey securityKey)
        {
            // Deleting by name first makes the following insert replace the key's level, so
            // repeated calls leave one row for the name.
            Execute(DELETE_SECURITY_KEY, QueryParameter.Single("Name", securityKey.Name));

            Execute(INSERT_SECURITY_KEY, new QueryParameter("Name", securityKey.Name),
                                         new QueryParameter("Level", securityKey.Level));
        }

        public void Update(User user)
        {
            //Only if password is provided; password might not be updated
            if (user.Password != null)
            {
                ValidatePassword(user.Id, user.Password);
            }

            Execute(UPDATE_USER, new QueryParameter("Id", user.Id),
                                 new QueryParameter("FirstName", user.FirstName),
                                 new QueryParameter("LastName", user.LastName),
                                 new QueryParameter("AccessLevel", user.AccessLevel),
                                 new QueryParameter("Password", user.Password),
                                 new QueryParameter("IsEnabled", user.IsEnabled),
                                 new QueryParameter("Email", user.Email));
        }

        public User GetUserById(object id)
        {
            return Get(GET_BY_ID, QueryParameter.Single("id", id), userRowMapper);
        }

        public int GetMaxAccessLevel()
        {
            // Returns the highest AccessLevel over all users, enabled or not.
            return Get<int>(GET_MAX_ACCESS_LEVEL);
        }

        public User GetUserByEmail(string email)
        {
            return Get(GET_BY_EMAIL, QueryParameter.Single("Email", email), userRowMapper);
        }
    }
}
