using System;

namespace Brinevex.Common.Logging
{
    /// <summary>
    /// Creates the logger of a type; its level comes from Log.properties.
    /// </summary>
    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type)
        {
            return new Logger(type?.FullName ?? string.Empty);
        }

        public static ILogger GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }
    }
}
