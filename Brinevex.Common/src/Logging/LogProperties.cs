/*
 * Process-wide logging settings read from Log.properties in the application base directory with
 * XmlSerializer, or defaults when that file is absent. Instance builds the singleton on first use
 * and ensures the log directory exists. Setting FilePath expands {user} and {app} placeholders
 * into the absolute LogFilePath that FileWriter opens. Loggers holds per-type level overrides read
 * by Logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Brinevex.Common.Logging
{
    public class LogProperties
    {
        #region Fields
        /// <summary>
        /// Defaults used when the config omits them: millisecond timestamps, Warning level and a
        /// log file held open.
        /// </summary>
        private string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private LogLevel level = LogLevel.Warning;
        private bool isFileLocked = true;
        private string relativeFilePath;
        private static LogProperties instance;
        private List<TypeProperties> _filters;
        #endregion

        /// <summary>
        /// XmlSerializer also calls this constructor before applying config elements, so the
        /// default path exists until a FilePath element replaces it.
        /// </summary>
        public LogProperties()
        {
            CreateDefaultFilePath();
        }

        #region Properties

        public static LogProperties Instance
        {
            get
            {
                if (instance == null)
                {
                    InitProperties();

					// This must follow InitProperties because EnsureDirectoryExists does nothing
					// while instance is null.
					EnsureDirectoryExists();
				}

                return instance;
            }
        }

        /// <summary>
        /// Not set when Assembly.GetEntryAssembly returns null, in which case FileWriter writes
        /// nothing.
        /// </summary>
        internal string LogFilePath
        {
            get;
            private set;
        }

        public string FilePath
        {
            get
            {
                return relativeFilePath;
            }
            set
            {
                relativeFilePath = value;

                // {user} becomes the local application data folder, so {user}\Log\{app}.log ends
                // up under that folder with the entry assembly's name as the file name.
                var path = relativeFilePath.Replace("{user}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

                // Check if file is relative; if it is, combine it with root directory to make full path
                if (!Path.IsPathRooted(path))
                {
                    // FileInfo resolves a relative path against the current working directory.
                    FileInfo file = new FileInfo(value);

                    if (file != null)
                    {
                        path = file.FullName;
                    }
                }

				Assembly entry = Assembly.GetEntryAssembly();

				if (entry != null)
				{
					LogFilePath = path.Replace("{app}", entry.GetName().Name);
				}

				// While the first instance is being built, instance is still null here, so the
				// Instance getter creates the directory afterwards.
				EnsureDirectoryExists();
            }
        }

        public string DateTimeFormat { get { return dateTimeFormat; } set { dateTimeFormat = value; } }

        public LogLevel Level { get { return level; } set { level = value; } }

        public bool IsFileLocked
        {
            get { return isFileLocked; }
            set { isFileLocked = value; }
        }

        /// <summary>
        /// Each Logger element supplies the Type prefix and Level that Logger matches against its
        /// declaring type.
        /// </summary>
        [XmlArrayItem("Logger")]
        public List<TypeProperties> Loggers
        {
            get
            {
                if (_filters == null)
                {
                    _filters = new List<TypeProperties>();
                }

                return _filters;
            }
            set
            {
                _filters = value;
            }
        }

        public string Appender { get; set; }
		#endregion

		#region Static methods
		static void EnsureDirectoryExists()
		{
			if (instance == null)
			{
				return;
			}

			// Only the directory is created; the file appears on the first write.
			if (!string.IsNullOrEmpty(instance.LogFilePath) &&
				!File.Exists(instance.LogFilePath))
			{
				FileInfo fileInfo = new FileInfo(instance.LogFilePath);

				Directory.CreateDirectory(fileInfo.Directory.FullName);
			}
		}
		
        static void InitProperties()
        {
            string logConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.properties");

            // An existing config is deserialized; otherwise a default instance is created and also
            // written out.
            if (File.Exists(logConfigPath))
		    {
                // A config that fails to parse is kept on disk and defaults are used in memory.
                try
                {
                    instance = Deserialize(logConfigPath);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Log.properties could not be read: " + ex);
                    instance = new LogProperties();
                }
            }
            else
            {
                CreateNewProperties(logConfigPath);
            }
        }

        static void CreateNewProperties(string configPath)
        {
            instance = new LogProperties();
            
            try
            {
                LogProperties.Serialize(Path.Combine(Assembly.GetExecutingAssembly().Location, configPath), instance);
            }
            catch
            { }
        }

        static void Serialize(string filename, object objectToSerialize)
        {
			XmlSerializer x = new XmlSerializer(objectToSerialize.GetType(), new Type[0]);

			using (TextWriter writer = new StreamWriter(filename, false))
			{
				x.Serialize(writer, objectToSerialize);
				writer.Close();
			}
        }

        static LogProperties Deserialize(string filename)
        {
			XmlSerializer x = new XmlSerializer(typeof(LogProperties), new Type[0]);

			using (TextReader reader = new StreamReader(filename))
            {
                var result = x.Deserialize(reader);
                reader.Close();
                return result as LogProperties;
            }
        }
        #endregion

        #region Methods
        void CreateDefaultFilePath()
        {
            this.relativeFilePath = @"Log\{app}.log";
            this.FilePath = this.relativeFilePath;
        }
        #endregion
    }

    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Off
    }
}
