using System;
using System.Threading;

namespace Brinevex.Pos.Common.Helpers
{
    public static class RetryHelper
    {
        /// <summary>
        /// Calls <paramref name="func"/> up to <paramref name="attempts"/> times, waiting
        /// <paramref name="delay"/> milliseconds between them. A failure the callback does not
        /// accept, or the last one, reaches the caller.
        /// </summary>
        public static T Try<T>(Func<T> func, int delay, int attempts = 3, Func<Exception, bool> exceptionCallback = null)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return func();
                }
                catch (Exception ex) when (attempt < attempts && (exceptionCallback == null || exceptionCallback(ex)))
                {
                    Thread.Sleep(delay);
                }
            }
        }

        public static void Try(Action action, int delay, int attempts = 3)
        {
            Try<object>(() => { action(); return null; }, delay, attempts);
        }
    }
}
