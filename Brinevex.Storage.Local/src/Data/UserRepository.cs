/*
 * Stores users and security keys. Passwords are kept only as the uppercase hex SHA-256 digest from
 * Encrypt, and that digest also identifies a user at login, where GetUser finds an enabled user by
 * it. For that reason Insert and Update call ValidatePassword before writing, so no two users
 * share a digest. Each security key maps a name to a level and is replaced by a delete followed by
 * an insert.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Brinevex.Storage.Local.Data
{
    public class UserRepository : DataRepository<User>
    {
        private static readonly string GET_ALL_USERS = "SELECT Id, FirstName, LastName, AccessLevel, IsEnabled, Email FROM User";
        /// <summary>
        /// Matching IsEnabled=1 means a disabled user's password finds no one.
        /// </summary>
        private static readonly string GET_BY_PASSWORD = GET_ALL_USERS + " WHERE IsEnabled=1 AND Password = :Password";
        private static readonly string GET_BY_ID = GET_ALL_USERS + " WHERE Id = :id";
        /// <summary>
        /// COLLATE NOCASE makes the email match ignore ASCII letter case.
        /// </summary>
        private static readonly string GET_BY_EMAIL = GET_ALL_USERS + " WHERE Email = :email COLLATE NOCASE";
        private static readonly string SELECT_SECURITY_KEYS = "SELECT Name, Level FROM SecurityKey";
        private static readonly string DELETE_SECURITY_KEY = "DELETE FROM SecurityKey WHERE Name=:Name";
        private static readonly string INSERT_SECURITY_KEY = "INSERT INTO SecurityKey (Name, Level) VALUES (:Name, :Level)";

        private static readonly string INSERT_USER = "INSERT INTO User (FirstName, Lastname, AccessLevel, Password, IsEnabled, Email) VALUES (:FirstName, :Lastname, :AccessLevel, :Password, :IsEnabled, :Email)";
        /// <summary>
        /// The CASE keeps the stored Password when :Password is null, so Update can change the
        /// other fields without touching the digest.
        /// </summary>
        private static readonly string UPDATE_USER = "UPDATE User SET FirstName=:FirstName, Lastname=:Lastname, IsEnabled=:IsEnabled, Email=:Email, AccessLevel=:AccessLevel, Password = CASE WHEN :Password IS NULL THEN Password ELSE :Password END WHERE Id=:Id";

        private static readonly string GET_MAX_ACCESS_LEVEL = "SELECT MAX(AccessLevel) FROM User";

        private static readonly string VALIDATE_PASSWORD = "SELECT Id FROM User WHERE Password = :Password AND Id <> :Id";

        private static readonly UserRowMapper userRowMapper = new UserRowMapper();

        /// <summary>
        /// Hashes the UTF-8 bytes of the password with SHA-256 and writes each of the 32 bytes as
        /// two uppercase hex digits, giving a 64-character string. The same input always gives the
        /// same string, and the equality lookups on Password depend on that. A null password throws
        /// inside Encoding.
        /// </summary>
        private static string Encrypt(string password)
        {
            SHA256Managed hashString = new SHA256Managed();
            StringBuilder hex = new StringBuilder();

            foreach (byte x in hashString.ComputeHash(Encoding.UTF8.GetBytes(password), 0, Encoding.UTF8.GetByteCount(password)))
            {
                hex.Append(x.ToString("X2"));
            }

            return hex.ToString();
        }

        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="InvalidPasswordException">A user with the same password already exists.</exception>
        private void ValidatePassword(object userId, string password)
        {
            // A non-null result means some user other than userId already stores this digest.
            if (Get<object>(VALIDATE_PASSWORD, new[] {
                                                            new SQLiteQueryParameter("Id", userId),
                                                            new SQLiteQueryParameter("Password", password) }) != null)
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
            long lastId = 0;

            var password = Encrypt(user.Password);

            // Id 0 is passed because the new user has no row yet, so the digest is compared with
            // every stored user whose Id is not 0.
            ValidatePassword(lastId, password);

            Execute(INSERT_USER,
                new[] {
                                new SQLiteQueryParameter("FirstName", user.FirstName),
                                new SQLiteQueryParameter("LastName", user.LastName),
                                new SQLiteQueryParameter("AccessLevel", user.AccessLevel),
                                new SQLiteQueryParameter("Password", password),
                                new SQLiteQueryParameter("IsEnabled", user.IsEnabled),
                                new SQLiteQueryParameter("Email", user.Email)
                }, out lastId);

            // The new row id is written back to the user, and the return value reports whether the
            // insert produced a positive id.
            user.Id = lastId;

            return lastId > 0;
        }

        public User GetUser(string password)
        {
            var encrypted = Encrypt(password);

            return Get(
                GET_BY_PASSWORD,
                SQLiteQueryParameter.Single("Password", encrypted),
                userRowMapper);
        }

        public IEnumerable<SecurityKey> GetSecurityKeys()
        {
            // Opens its own Connector on DataFile instead of using the base helpers, and disposes
            // it when the method returns.
            using (var input = new Connector(DataFile))
            {
                return input.Select<SecurityKey>(SELECT_SECURITY_KEYS);
            }
        }

        public void SetSecurityLevel(SecurityKey securityKey)
        {
            // The delete followed by the insert leaves exactly one row for this name. Both
            // commands go to one Execute call.
            var commands = new[] {
                        new PreparedCommand(DELETE_SECURITY_KEY, SQLiteQueryParameter.Single("Name", securityKey.Name)),
                        new PreparedCommand(INSERT_SECURITY_KEY, new SQLiteQueryParameter[]
                        {
                            new SQLiteQueryParameter("Name", securityKey.Name),
                            new SQLiteQueryParameter("Level", securityKey.Level)
                        })
                    };

            Execute(commands);
        }

        public void Update(User user)
        {
            string password = null;

            // A null Password means leave it unchanged: there is no hashing and no uniqueness
            // check, and the null parameter makes the CASE in UPDATE_USER keep the current digest.
            if (user.Password != null)
            {
                password = Encrypt(user.Password);
                ValidatePassword(user.Id, password);
            }

            Execute(UPDATE_USER, new[] {
                    new SQLiteQueryParameter("Id", user.Id),
                    new SQLiteQueryParameter("FirstName", user.FirstName),
                    new SQLiteQueryParameter("LastName", user.LastName),
                    new SQLiteQueryParameter("AccessLevel", user.AccessLevel),
                    new SQLiteQueryParameter("Password", password),
                    new SQLiteQueryParameter("IsEnabled", user.IsEnabled),
                    new SQLiteQueryParameter("Email", user.Email)
        });
        }

        public User GetUserById(object id)
        {
            return Get(GET_BY_ID, SQLiteQueryParameter.Single("id", id), userRowMapper);
        }

        public int GetMaxAccessLevel()
        {
            // MAX is read as a 64-bit integer and narrowed to int.
            return System.Convert.ToInt32(Get<long>(GET_MAX_ACCESS_LEVEL));
        }

        public User GetUserByEmail(string email)
        {
            return Get(GET_BY_EMAIL, SQLiteQueryParameter.Single("Email", email), userRowMapper);
        }
    }
}
