/*
 * Base class for the local services: holds an optional database file path and opens SQLite
 * repositories against it, leaving the dispose pattern for subclasses to fill in.
 */
using Brinevex.Data.SQLite;
using System;
namespace Brinevex.Storage.Local.Services
{
    public abstract class LocalService : IDisposable
    {
        private string _databaseFilePath;
        public LocalService()
        {
        }

        public LocalService(string dataFile) : this()
        {
            DatabaseFile = dataFile;
        }

        protected string DatabaseFile
        {
            get
            {
                // An unset or null path falls back to the initializer's default file.
                return _databaseFilePath ?? SQLiteRepositoryInitializer.DefaultDatabaseFile;
            }
            set
            {
                _databaseFilePath = value;
            }
        }

        /// <summary>
        /// Initializes a repository / manager
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        protected T InitializeRepository<T>() where T : IDataRepository, new()
        {
            // The path is read at call time, so derived constructors that call this see the file
            // set by LocalService(string), whose body runs before theirs.
            return SQLiteRepositoryInitializer.Init<T>(DatabaseFile);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes repositories / managers.
        /// </summary>
        /// <param name="disposing"></param>
        public virtual void Dispose(bool disposing)
        {
        }
    }
}
