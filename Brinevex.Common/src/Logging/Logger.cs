/*
 * Filters and formats log messages for one declaring type and hands each line to FileWriter. The
 * level comes from LogProperties, replaced by the configured entry whose Type is the longest
 * case-insensitive prefix of the declaring type name. Every public method funnels into Write,
 * which drops messages below the level, adds the calling method at Debug level and builds
 * "timestamp LEVEL type:method - message".
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Brinevex.Common.Logging
{
    public class Logger : ILogger
    {
        private const string METHOD_SEPARATOR = ":";

        private const string EMPTY_SPACE = " ";

        private const string LINE = " - ";

        private string declaringType;
        private StackFrame stackFrame;

        private string callingMethod = string.Empty;

        private LogLevel logLevel;

        #region Properties
        public bool IsDebugEnabled
        {
            // LogLevel rises from Debug to Off, so a lower configured level enables more; Off
            // disables these and errors too.
            get { return logLevel <= LogLevel.Debug; }
        }

        public bool IsInfoEnabled
        {
            get { return logLevel <= LogLevel.Info; }
        }

        public bool IsWarningEnabled
        {
            get { return logLevel <= LogLevel.Warning; }
        }

        public LogLevel Level { get { return logLevel; } set { logLevel = value; } }
        #endregion

        internal Logger(string declaringType)
        {
            this.declaringType = declaringType;

			logLevel = LogProperties.Instance.Level;

            if (LogProperties.Instance.Loggers.Count > 0)
            {
                // The longest prefix wins: for App.Data.Repo, entries App at Info and App.Data at
                // Debug give Debug.
                TypeProperties properties = LogProperties.Instance.Loggers.Where(x => declaringType.ToUpper().StartsWith(x.Type.ToUpper())).OrderByDescending(x => x.Type.Length).FirstOrDefault();

                if (properties != null)
                {
                    logLevel = properties.Level;
                }
            }
        }

        public void Debug(string message)
        {
            Write(message, LogLevel.Debug);
        }

        public void Info(string message)
        {
			Write(message, LogLevel.Info);
        }

        public void Warning(string message)
        {
            Write(message, LogLevel.Warning);
        }

        public void Error(string message)
        {
            Write(message, LogLevel.Error);
        }

        /// <summary>
        /// The message is followed by the stack trace, then the first inner exception's message and
        /// trace, each on new lines; deeper inner exceptions are not included.
        /// </summary>
        public void Error(Exception ex)
        {
            Write(string.Format("{0}{1}{2}",
                            ex.Message,
                            ex.StackTrace != null ? string.Format("{0}{1}", Environment.NewLine, ex.StackTrace) : string.Empty,
                            ex.InnerException != null ? string.Format("{0}Inner exception: {1}{2}{3}",
                                                        Environment.NewLine,
                                                        ex.InnerException.Message,
                                                        Environment.NewLine,
                                                        ex.InnerException.StackTrace) : string.Empty),
                            LogLevel.Error);
        }

        /// <summary>
        /// Same layout as the exception-only overload, with the caller's message on its own line
        /// first.
        /// </summary>
        public void Error(string message, Exception ex)
        {
            Write(string.Format("{0}{1}{2}{3}{4}",
                            message,
                            Environment.NewLine,
                            ex.Message,
                            ex.StackTrace != null ? string.Format("{0}{1}", Environment.NewLine, ex.StackTrace) : string.Empty,
                            ex.InnerException != null ? string.Format("{0}Inner exception: {1}{2}{3}",
                                                        Environment.NewLine,
                                                        ex.InnerException.Message,
                                                        Environment.NewLine,
                                                        ex.InnerException.StackTrace) : string.Empty),
                            LogLevel.Error);
        }

        private void Write(string message, LogLevel level)
        {
            // With logLevel Warning, Debug and Info calls return here while Warning and Error
            // pass.
            if (logLevel > level)
            {
                return;
            }

			if (IsDebugEnabled)
			{
				// Log calling method only in debug level
				stackFrame = new StackFrame(2, false);
				// Frame 0 is Write and frame 1 the public method such as Debug, so frame 2 is the
				// code that called the logger.
				callingMethod = stackFrame?.GetMethod()?.Name;
			}

			// The timestamp is local time in the configured DateTimeFormat, by default yyyy-MM-dd
			// HH:mm:ss.fff.
			StringBuilder sb = new StringBuilder(DateTime.Now.ToString(LogProperties.Instance.DateTimeFormat));
            sb.Append(EMPTY_SPACE);
            sb.Append(level.ToString().ToUpper());
            sb.Append(EMPTY_SPACE);
            sb.Append(declaringType);

            if (!string.IsNullOrEmpty(callingMethod))
            {
                sb.Append(METHOD_SEPARATOR);
                sb.Append(callingMethod);
            }

            sb.Append(LINE);

            sb.Append(message);

			FileWriter.Instance.WriteLine(sb.ToString());
        }
    }
}
