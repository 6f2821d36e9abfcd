/*
 * Resolves the default SQLite database file once and creates data repositories pointed at a given
 * file. The path comes from configuration when set. Otherwise the first existing pos.db under the
 * application root or the local application data folder is used, falling back to the application
 * root path. Because the fallback is never empty, the result is cached in the static field for the
 * rest of the process.
 */
using System.Collections.Generic;
using Brinevex.Pos.Core;
using Brinevex.Data.SQLite;
using System.IO;

namespace Brinevex.Storage.Local
{
    public class SQLiteRepositoryInitializer
    {
        private static string _defaultDatabaseFile;
        public static string DefaultDatabaseFile
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultDatabaseFile))
                {
                    _defaultDatabaseFile = Configuration<Config>.Instance.DatabasePath;

                    if (string.IsNullOrEmpty(_defaultDatabaseFile))
                    {
                        // Check app directory
                        var possibleFilePaths = new List<string>
                        {
                            Path.Combine(ApplicationData.Instance.RootDirectory, "Data", "pos.db"),
                            Path.Combine(ApplicationData.GetLocalApplicationDataDirectory(), "Data", "pos.db")
                        };

                        foreach (var path in possibleFilePaths)
                        {
                            if (File.Exists(path))
                            {
                                _defaultDatabaseFile = path;

                                break;
                            }
                        }

                        // On the first start there is no file yet: migrations create it in the
                        // application directory.
                        _defaultDatabaseFile = _defaultDatabaseFile ?? possibleFilePaths[0];
                    }
                }

                return _defaultDatabaseFile;
            }
        }

        /// <summary>
        /// Uses the cached default path, so every repository made this way shares one database
        /// file.
        /// </summary>
        public static T Init<T>() where T : IDataRepository, new()
        {
            return Init<T>(DefaultDatabaseFile);
        }

        public static T Init<T>(string databaseFilePath) where T : IDataRepository, new()
        {
            // The repository is returned with only DataFile set.
            var repository = new T();

            repository.DataFile = databaseFilePath;

            return repository;
        }
    }
}
