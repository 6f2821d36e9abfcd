/*
 * Base class for the tasks that run during application startup. Each subclass supplies a
 * translated Message, and may report progress or an error through the two events. SetError stores
 * the exception in the workflow context under BOOTSTRAP_EXCEPTION before raising Error. Handlers
 * and later tasks can therefore read it from the context. ReloadView publishes a view request for
 * the bootstrap loader page.
 */
using System;
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public abstract class BootstrapTaskBase : Task
    {
        /// <summary>
        /// Display text for the task, which each subclass takes from TranslationService.
        /// </summary>
        public abstract string Message { get; }

        public event EventHandler<BootstrapProgressEventArgs> ProgressChanged;
        public event EventHandler<BootstrapErrorEventArgs> Error;

        protected void ReportProgress(BootstrapProgressEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        protected void SetError(Exception ex)
        {
            // The context is written before the event fires, so an Error handler can already read
            // BOOTSTRAP_EXCEPTION.
            Context.SetVariable("BOOTSTRAP_EXCEPTION", ex);

            Error?.Invoke(this, new BootstrapErrorEventArgs(ex));
        }

        /// <summary>
        /// Requests the bootstrap loader view.
        /// </summary>
        protected void ReloadView()
        {
            EventAggregator.Instance.GetEvent<ViewRequestEvent>()
                 .Publish(new ViewRequestPayload("/Brinevex.Pos.Presentation;component/Views/Bootstrap/BootstrapLoader.xaml"));
        }
    }
}
