/*
 * Contract for level-filtered logging: callers can test which levels are enabled before building
 * costly messages, and errors may carry an exception.
 */
using System;

namespace Brinevex.Common.Logging
{
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarningEnabled { get; }
        LogLevel Level { get; set; }

        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
    }
}
