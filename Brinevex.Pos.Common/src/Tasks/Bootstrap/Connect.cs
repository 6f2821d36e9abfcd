/*
 * Opens the database connection without blocking the caller. Execute only queues work on the WPF
 * dispatcher at ContextIdle priority and returns at once. That work starts a BackgroundWorker
 * whose DoWork calls IConnectionService.Connect off the UI thread. RunWorkerCompleted then chooses
 * the next transition. A false result or an exception exits the workflow.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class Connect : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Message => TranslationService.GetTranslation("Bootstrap.Connect");

        public override void Execute()
        {
            // Move execution to level of UI to minimize exceptions coming from
            // other threads that could terminate the application
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Written by DoWork and read by RunWorkerCompleted; it stays false when Connect
                // throws.
                bool isConnected = false;

                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            logger.Debug("Initializing database connection.");

                            var connectionService = BrinevexContainer.Resolve<IConnectionService>();

                            isConnected = connectionService.Connect();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex);

                            // SetError runs on the worker thread here, so Error handlers are
                            // invoked on that thread.
                            SetError(ex);
                        }
                    };

                    // The worker was started from the dispatcher thread, so BackgroundWorker
                    // raises this event back on the UI thread.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        if (!isConnected)
                        {
                            ChooseTransition(Workflow.TransitionType.Exit);
                        }
                        else
                        {
                            ChooseTransition();
                        }
                    };

                    // RunWorkerAsync returns immediately, so the using block ends while the
                    // connection attempt is still running.
                    worker.RunWorkerAsync();
                }

            }), DispatcherPriority.ContextIdle);
        }
    }
}
