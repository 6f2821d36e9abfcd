using Brinevex.Common.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

namespace Brinevex.Pos.Common.Helpers
{
    public static class SystemHelper
    {
        /// <summary>
        /// Logs each loader exception of a failed type load, which its own message leaves out.
        /// </summary>
        public static void LogTypeLoadException(ReflectionTypeLoadException ex, ILogger logger)
        {
            foreach (var loaderException in ex.LoaderExceptions.Where(x => x != null))
            {
                logger.Error(loaderException);
            }
        }

        /// <summary>
        /// Shuts the program down and starts it again once it has exited.
        /// </summary>
        public static void Restart()
        {
            Application.Current.Exit += (s, e) => Process.Start(Environment.ProcessPath, "restart");

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs the work on a background worker; completed or error then runs on the calling
        /// (UI) thread.
        /// </summary>
        public static void RunInBackground(Action work, Action completed = null, Action<Exception> error = null)
        {
            RunInBackground<object>(() => { work(); return null; }, x => completed?.Invoke(), error);
        }

        public static void RunInBackground<T>(Func<T> work, Action<T> completed, Action<Exception> error = null)
        {
            var worker = new BackgroundWorker();

            worker.DoWork += (s, e) => e.Result = work();
            worker.RunWorkerCompleted += (s, e) =>
            {
                worker.Dispose();

                if (e.Error != null)
                {
                    error?.Invoke(e.Error);
                }
                else
                {
                    completed?.Invoke((T)e.Result);
                }
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The MD5 hash of the file's content as lower-case hex, the form in which an update
        /// gives the hash its file must have.
        /// </summary>
        public static string GetMD5HashFor(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
            }
        }
    }
}
