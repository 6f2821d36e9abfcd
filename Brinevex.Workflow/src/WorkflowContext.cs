using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Workflow
{
    /// <summary>
    /// One running instance of a workflow: its tasks, its shared variables and the events that tell
    /// its callers how it runs and how it ended.
    /// </summary>
    public class WorkflowContext : IDisposable
    {
        public WorkflowContext()
        {
            ID = Guid.NewGuid();
            Tasks = new List<Task>();
            Variables = new List<WorkflowVariable>();
        }

        public event WorkflowContextEventHandler Completed;

        public event WorkflowErrorEventHandler Error;

        public event TaskEventHandler TaskExecuting;

        public event TaskEventHandler TaskExecuted;

        public Guid ID { get; private set; }

        public string Name { get; set; }

        public bool UseWorkflowPool { get; set; }

        public WorkflowAction Action { get; set; }

        public List<Task> Tasks { get; private set; }

        public List<WorkflowVariable> Variables { get; private set; }

        public Task CurrentTask { get; set; }

        /// <summary>
        /// Set when an abort task ended the workflow as cancelled.
        /// </summary>
        public bool IsCanceled { get; private set; }

        // Set while the workflow runs; a Dispose meanwhile waits for its end, so a workflow that
        // goes on through the dispatcher still reports its completion.
        private bool isRunning;
        private bool isDisposePending;

        /// <summary>
        /// Starts the workflow at its start task.
        /// </summary>
        public void Run()
        {
            Task start = Tasks.FirstOrDefault(t => t is StartTask);

            if (start == null)
            {
                throw new Exceptions.TaskNotFoundException(typeof(StartTask).Name);
            }

            isRunning = true;
            OnExecutingTask(start);
            CurrentTask = start;
            start.Execute();
        }

        public object GetVariable(string name)
        {
            return Variables.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// A missing variable gives the type's default; a bool stored as text is parsed.
        /// </summary>
        public T GetVariable<T>(string name)
        {
            object value = GetVariable(name);

            if (value == null)
            {
                return default(T);
            }

            if ((typeof(T) == typeof(bool) || typeof(T) == typeof(bool?)) && !(value is bool))
            {
                bool.TryParse(value.ToString(), out bool parsed);
                return (T)(object)parsed;
            }

            return (T)value;
        }

        /// <summary>
        /// The variable named after the type, as "User" for User.
        /// </summary>
        public T GetVariable<T>() => GetVariable<T>(typeof(T).Name);

        public void SetVariable(string name, object value)
        {
            var variable = Variables.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (variable != null)
            {
                variable.Value = value;
            }
            else
            {
                Variables.Add(new WorkflowVariable(name, value));
            }
        }

        public void OnExecutingTask(Task task)
        {
            TaskExecuting?.Invoke(this, new TaskEventArgs(task));
        }

        public void OnTaskExecuted(Task task)
        {
            TaskExecuted?.Invoke(this, new TaskEventArgs(task));
        }

        /// <summary>
        /// Reports a task's failure to the Error subscribers; the workflow does not go on by itself.
        /// </summary>
        public void OnError(Task task, Exception exception)
        {
            Error?.Invoke(this, new WorkflowExceptionEventArgs(exception?.Message, exception) { CurrentTask = task });
        }

        /// <summary>
        /// Called by the end task: the workflow completed.
        /// </summary>
        public void End(Task task)
        {
            OnTaskExecuted(task);
            Completed?.Invoke(this, new WorkflowContextEventArgs { CurrentTask = task });
            OnEnded();
        }

        /// <summary>
        /// Called by the abort task: the workflow ends, cancelled or not.
        /// </summary>
        public void Abort(bool isCanceled)
        {
            IsCanceled = isCanceled;
            OnTaskExecuted(CurrentTask);
            Completed?.Invoke(this, new WorkflowContextEventArgs { CurrentTask = CurrentTask, Cancel = isCanceled });
            OnEnded();
        }

        private void OnEnded()
        {
            isRunning = false;

            if (isDisposePending)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            if (isRunning)
            {
                isDisposePending = true;
                return;
            }

            Completed = null;
            Error = null;
            TaskExecuting = null;
            TaskExecuted = null;
            GC.SuppressFinalize(this);
        }
    }
}
