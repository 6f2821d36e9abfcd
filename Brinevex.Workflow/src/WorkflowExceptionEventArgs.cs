/*
 * Error data for workflow error handlers: an exception with a message, an optional inner
 * exception, the task involved and a writable Cancel flag, passed along with the sending
 * WorkflowContext.
 */
using System;
namespace Brinevex.Workflow
{
	public class WorkflowExceptionEventArgs : Exception
	{
		public WorkflowExceptionEventArgs()
		{

		}

		public WorkflowExceptionEventArgs(string message)
			: base(message)
		{
		}


		public WorkflowExceptionEventArgs(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// No constructor sets this, so it stays null until whoever raises the error assigns it.
		/// </summary>
		public Task CurrentTask
		{
			get;
			set;
		}

		public bool Cancel
		{
			get;
			set;
		}
	}

    /// <summary>
    /// Workflow exception handler.
    /// </summary>
    public delegate void WorkflowErrorEventHandler(WorkflowContext sender, WorkflowExceptionEventArgs e);
}
