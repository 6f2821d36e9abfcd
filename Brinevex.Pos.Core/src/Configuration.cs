using System;
using System.IO;
using System.Reflection;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// A module's settings, read as XML from the file that its ConfigurationAttribute names the
    /// first time Instance is read; a missing or unreadable file gives the defaults.
    /// </summary>
    public abstract class Configuration<T> : ICloneable where T : Configuration<T>, new()
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(Configuration<T>));

        private static T instance;

        public static T Instance => instance ?? (instance = Load());

        public static string FilePath
        {
            get
            {
                var attribute = typeof(T).GetCustomAttribute<ConfigurationAttribute>(true);
                string directory = attribute != null && attribute.IsInApplicationData
                    ? ApplicationData.GetLocalApplicationDataDirectory()
                    : Path.GetDirectoryName(typeof(T).Assembly.Location);

                if (!string.IsNullOrEmpty(attribute?.DirectoryName))
                {
                    directory = Path.Combine(directory, attribute.DirectoryName);
                }

                return Path.Combine(directory, attribute?.FileName ?? typeof(T).Name + ".xml");
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            Serializer.ToFile(FilePath, this);
        }

        /// <summary>
        /// Reads the file again; Instance is the fresh copy afterwards.
        /// </summary>
        public void Reload()
        {
            instance = Load();
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        private static T Load()
        {
            if (File.Exists(FilePath))
            {
                try
                {
                    return Serializer.FromFile<T>(FilePath);
                }
                catch (Exception ex)
                {
                    logger.Error($"Unable to read settings from {FilePath}", ex);
                }
            }

            return new T();
        }
    }
}
