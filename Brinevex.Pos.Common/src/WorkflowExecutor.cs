/*
 * Runs workflows as a stack, so a workflow started while another is running becomes the current
 * one until it completes. Execute hooks the workflow's Completed and task events, pushes it and
 * runs it, and the task events keep CurrentTask pointing at the task in progress. On completion
 * the finished workflow must be on top: it is unhooked and popped, and its VIEW_MODEL is disposed.
 * The workflow beneath is then either moved on according to the payload's transition settings or
 * has its own current task restored. WorkflowExecutionCompleted is raised before the finished
 * workflow is disposed.
 */
using System;
using System.Collections.Generic;
using Brinevex.Common.Logging;
using Brinevex.Workflow;
using Brinevex.Modularity.Infrastructure;
using System.Reflection;
using Brinevex.Pos.Common.Events;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Tasks;

namespace Brinevex.Pos.Common
{
    public class WorkflowExecutorEventArgs : EventArgs
    {
        public WorkflowExecutorEventArgs(WorkflowContext workflow)
        {
            this.WorkflowContext = workflow;
        }

        public WorkflowContext WorkflowContext { get; private set; }
    }

    public class WorkflowExecutor
    {
        static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The top of the stack is the innermost running workflow, which Current returns.
        /// </summary>
        Stack<WorkflowExecutorPayload> stack = new Stack<WorkflowExecutorPayload>();
        Task _currentTask;
        object locker = new object();         

        public event EventHandler<WorkflowExecutorEventArgs> WorkflowExecutionCompleted;

        public void Execute(WorkflowExecutorPayload payload)
        {
            if(payload.Workflow == null)
            {
                // A payload built from a name is resolved to a workflow instance here.
                payload.Workflow = WorkflowManager.GetInstance(payload.WorkflowName);
            }

            // Handlers are attached before Run so events raised during the run are caught.
            payload.Workflow.Completed += OnWorkflowCompleted;
            payload.Workflow.TaskExecuting += OnTaskExecuting;
            payload.Workflow.TaskExecuted += OnTaskExecuted;

            // Pushed before Run so that Current already returns this workflow while it runs.
            stack.Push(payload);

            payload.Workflow.Run();
        }

        public void ExecuteTask(Task task)
        {
            // CurrentTask is set before Execute, so OnTaskExecuting and OnTaskExecuted assignments
            // made during it are kept.
            this.CurrentTask = task;

            if (this.Current != null)
            {
                this.Current.CurrentTask = task;
            }

            task.Execute();
        }

        public void ExecuteCurrentTask(bool setRefreshFlag = false)
        {
            // Does nothing when no workflow is running or no task is current.
            if(this.Current != null && this.CurrentTask != null)
            {
                // The flag is set on the task before it runs again, so the task can read it during
                // this run.
                if(setRefreshFlag)
                {
                    this.CurrentTask.SetVariable("ReloadCurrentTask", true);
                }

                this.CurrentTask.Execute();
            }
        }

        void OnTaskExecuted(object sender, TaskEventArgs e)
        {
            // Cleared only if the finished task is still the one recorded; when another task has
            // started since, the newer one stays current.
            if (e.Task == this.CurrentTask)
            {
                this.CurrentTask = null;
            }
        }

        void OnTaskExecuting(object sender, TaskEventArgs e)
        {
            // A task that isn't a Task leaves CurrentTask null.
            this.CurrentTask = e.Task as Task;
        }
        
        void OnWorkflowCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
        {
            // Completion handling runs under one lock, so two completions are not processed at the
            // same time.
            lock (locker)
            {
                // Completions must arrive innermost first; a workflow that isn't on top causes an
                // exception, and nothing is popped.
                if (!object.ReferenceEquals(stack.Peek().Workflow, sender))
                {
                    throw new Exception(string.Concat("Workflow ", sender.Name, " is not on the top of the stack. Current workflow: ", this.Current?.Name));
                }

                sender.Completed -= OnWorkflowCompleted;
                sender.TaskExecuting -= OnTaskExecuting;
                sender.TaskExecuted -= OnTaskExecuted;

                WorkflowExecutorPayload payload = stack.Pop();
                this.CurrentTask = null;

                // Only a VIEW_MODEL variable that implements IDisposable is disposed; other values
                // are left alone.
                var disposable = sender.GetVariable("VIEW_MODEL") as IDisposable;

                if(disposable != null)
                {
                    if (logger.IsDebugEnabled) logger.Debug(string.Format("Disposing workflow related view model {0}", disposable.GetType().Name));

                    disposable.Dispose();
                }

                // When the parent is not moved on, CurrentTask goes back to the parent's own
                // current task, or to null if the stack is now empty.
                if(!this.MoveToNextTask(payload))
                {
                    this.CurrentTask = this.Current?.CurrentTask;
                }

                this.WorkflowExecutionCompleted?.Invoke(this, new WorkflowExecutorEventArgs(sender));

                sender.Dispose();
            }
        }

        private bool MoveToNextTask(WorkflowExecutorPayload payload)
        {
            // Acts only when a parent workflow remains, that parent has a current task, and the
            // finished payload asked for AutoTransition.
            if (this.Current != null && this.Current.CurrentTask != null && payload.AutoTransition)
            {
                this.CurrentTask = this.Current.CurrentTask;
              
                // Checked in this order: a cancelled workflow with an ErrorTransitionName follows
                // that transition; otherwise a RedirectUri is requested as a view; otherwise
                // NextTransitionName is followed; otherwise a view task requests its own Uri
                // again; otherwise the default transition is taken. For example, a cancelled child
                // with no ErrorTransitionName but with a RedirectUri leads to the redirect.
                if (payload.Workflow.IsCanceled && !string.IsNullOrEmpty(payload.ErrorTransitionName))
                {
                    this.CurrentTask.ChooseTransition(payload.ErrorTransitionName);
                }
                else if (!string.IsNullOrEmpty(payload.RedirectUri))
                {
                    EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(payload.RedirectUri));
                }
                else if (!string.IsNullOrEmpty(payload.NextTransitionName))
                {
                    this.CurrentTask.ChooseTransition(payload.NextTransitionName);
                }
                else if(this.CurrentTask is BrinevexViewTask)
                {
                    EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(new ViewRequestPayload(((BrinevexViewTask)this.CurrentTask).Uri));
                }
                else
                {
                    this.CurrentTask.ChooseTransition();
                }

                return true;
            }

            return false;
        }

        public WorkflowContext Current
        {
            get
            {
                if (stack.Count > 0)
                {
                    return stack.Peek().Workflow;
                }
                else
                {
                    return null;
                }
            }
        }

        public Task CurrentTask
        {
            get => _currentTask;
            private set { _currentTask = value; }
        }

        public IEnumerable<WorkflowContext> All
        {
            get
            {
                // Enumerates the stack from the top, so the innermost workflow comes first and the
                // outermost last.
                foreach (var payload in stack)
                {
                    yield return payload.Workflow;
                }
            }
        }
    }
}
