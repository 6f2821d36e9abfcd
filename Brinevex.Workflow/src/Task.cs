using Brinevex.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Workflow
{
	/// <summary>
	/// Represents a generic task.
	/// </summary>
	public abstract class Task : ICloneable, IDisposable
	{
		private static readonly Brinevex.Common.Logging.ILogger logger = Common.Logging.LoggerFactory.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType
		);

		/// <summary>
		/// Initializes a new instance of the <see cref="Task"/> class.
		/// </summary>
		public Task()
		{
			// Both lists start empty, so lookups and routing on a new task find nothing rather
			// than a null list.
			Transitions = new List<Transition>();
			Variables = new List<WorkflowVariable>();
		}

		#region Properties

		/// <summary>
		/// ID of the task.
		/// </summary>
		public Guid ID { get; set; }

		/// <summary>
		/// Name of the task.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Workflow context for the task.
		/// </summary>
		public WorkflowContext Context { get; internal set; }

		/// <summary>
		/// Variables list.
		/// </summary>
		public List<WorkflowVariable> Variables { get; set; }

		/// <summary>
		/// List of transitions.
		/// </summary>
		public List<Transition> Transitions { get; set; }

		/// <summary>
		/// Gets or sets a previousTask task.
		/// </summary>
		public Task PreviousTask { get; set; }

		/// <summary>
		/// Gets or sets a previous transition.
		/// </summary>
		public Transition PreviousTransition { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Executes next transition in the process.
		/// </summary>
		public void ChooseTransition()
		{
			MoveToTransition(null);
		}

		/// <summary>
		/// Executes next transition in the process based on transition name.
		/// </summary>
		/// <param name="transitionName"></param>
		public void ChooseTransition(string transitionName)
		{
			// A null or empty name takes the default route. An unknown name throws instead of
			// falling back.
			if (!string.IsNullOrEmpty(transitionName))
			{
				var transition = Transitions.FirstOrDefault(
													t => t.Name.Equals(transitionName, StringComparison.OrdinalIgnoreCase));

				if (transition != null)
				{
					MoveToTransition(transition);
				}
				else throw new Exceptions.TransitionNotFoundException(transitionName);
			}
			else MoveToTransition(null);
		}

		/// <summary>
		/// Executes next transition in the process based and type.
		/// </summary>
		/// <param name="transitionType"></param>
		public void ChooseTransition(TransitionType transitionType)
		{
			// If no transition has this type, null is passed and the default route is taken.
			MoveToTransition(Transitions.FirstOrDefault(t => t.Type == transitionType));
		}

		/// <summary>
		/// Executes next transition in the process based on transition.
		/// </summary>
		/// <param name="transition"></param>
		public void ChooseTransition(Transition transition)
		{
			MoveToTransition(transition);
		}

		/// <summary>
		/// Sets a process variable value.
		/// </summary>
		/// <param name="name">Variable name.</param>
		/// <param name="value">Variable value</param>
		public void SetVariable(string name, Object value)
		{
			// Names match case-insensitively, so "Total" and "total" are the same variable. Every
			// stored variable needs a non-null name, because Equals is called on it.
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

		/// <summary>
		/// Get the value of the given variable by its name.
		/// </summary>
		/// <param name="name">Variable name.</param>
		public object GetVariable(string name)
		{
			var variable = Variables.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

			if (variable != null)
			{
				return variable.Value;
			}

			return null;
		}

		/// <summary>
		/// Get the value of the given variable by its name and reference type.
		/// </summary>
		/// <typeparam name="T">Variable type.</typeparam>
		/// <param name="name">Variable name.</param>
		public T GetVariable<T>(string name)
		{
			var value = GetVariable(name);

			// A non-bool value is parsed from its text. Unparsable text such as "yes" gives false,
			// and a null value also gives false.
			if (typeof(T) == typeof(bool) && !(value is bool))
			{
				if (value != null)
				{
					bool boolValue;

					bool.TryParse(value.ToString(), out boolValue);

					return (T)(object)boolValue;
				}
				else return default(T);
			}
			else if (value != null && typeof(T) == typeof(bool?) && !(value is bool?))
			{
				bool nullable;

				if (bool.TryParse(value.ToString(), out nullable))
				{
					return (T)(object)nullable;
				}
			}

			// Any other type is cast directly, so the stored value must already be a T.
			return (T)(value);
		}

		/// <summary>
		/// Tries to get an object value from the current context.
		/// </summary>
		/// <param name="propertyName"></param>
		public virtual object TryGetValue(string propertyName)
		{
			object variable = null;

			// Only the part before the first dot names the variable. For example,
			// "order.Customer.Name" looks up "order".
			var variableName = propertyName.Split('.')[0];

			if (logger.IsInfoEnabled)
			{
				logger.Info(
					string.Format("Trying to find value for {0}. Lookup variable {1} in global context.", 
					propertyName, variableName)
				);
			}

			// Search in the global context
			variable = Context.GetVariable(variableName);

			// The shared context is searched first, so a context variable hides a task variable
			// with the same name.
			if (variable == null)
			{
				if (logger.IsInfoEnabled)
					logger.Info("Workflow variable not found. Find variable in local task variables.");

				// Search in the local variables
				variable = GetVariable(variableName);
			}
			else if (logger.IsInfoEnabled)
			{
				logger.Info(string.Format("Variable found\n\t{0}", variable));
			}

			object value = null;

			if (variable != null)
			{
				// A dot at position 0 is not treated as a path separator.
				if (propertyName.IndexOf(".") > 0)
				{
					// For "order.Customer.Name" this leaves "Customer.Name", which is then read
					// from the variable.
					string realPropName = propertyName.Remove(0, propertyName.IndexOf(".") + 1);

					value = TypeHelper.GetPropertyValue(variable, realPropName);
				}
				else
				{
					value = variable;
				}
			}
			else if (logger.IsInfoEnabled)
			{
				logger.Info(
					string.Format("Variable {0} not found", propertyName)
				);
			}

			return value;
		}
		#endregion

		/// <summary>
		/// Returns the name of the task.
		/// </summary>
		public override string ToString()
		{
			// If Name is null, this falls back to the type name.
			return Name ?? base.ToString();
		}

		#region Virtual members

		/// <summary>
		/// Task executor method.
		/// </summary>
		public abstract void Execute();

		/// <summary>
		/// Triggered when leaving the task during the transition.
		/// </summary>
		/// <param name="transition"></param>
		protected virtual void OnLeave(Transition transition)
		{ }
		#endregion

		#region Private methods

		/// <summary>
		/// Moves to the next transition, based on given transition.
		/// </summary>
		/// <param name="transition">When set, workflow explicitly uses targeted transition. If not, transition is fetched from the default increment.</param>
		private void MoveToTransition(Transition transition)
		{
			// With no transition given, the route is the only transition, or else the first
			// DefaultTransition, or else the first SuccessTransition, or else the first in the
			// list. A task with no transitions throws.
			Task nextTask = null;

			Transition taskTransition = transition;

			if (transition != null)
			{
				nextTask = GetTaskById(Context, transition.TaskID);
			}
			else if (Transitions.Count > 0)
			{
				if (Transitions.Count == 1)
				{
					taskTransition = Transitions[0];
				}
				else
				{
					taskTransition = Transitions.FirstOrDefault(t => t.Type == TransitionType.DefaultTransition);

					if (taskTransition == null)
					{
						taskTransition = Transitions.FirstOrDefault(t => t.Type == TransitionType.SuccessTransition);

						if (taskTransition == null)
							taskTransition = Transitions[0];
					}
				}

				nextTask = GetTaskById(Context, taskTransition.TaskID);
			}
			else
			{
				// End
				throw new Exceptions.TransitionNotFoundException();
			}

			if (nextTask != null)
			{
				if (logger.IsDebugEnabled)
					logger.Debug(string.Format("Execute transition \"{0}\"", taskTransition.Name));

				// The target records its incoming route, and OnLeave runs on this task, before the
				// target executes.
				nextTask.PreviousTransition = taskTransition;

				OnLeave(taskTransition);

				// This runs synchronously and returns only after the next task's Execute returns.
				ExecuteNext(nextTask);
			}
			else
			{
				// The transition's TaskID matched no task in the context.
				throw new Exceptions.TaskNotFoundException(taskTransition.TaskID);
			}
		}

		/// <summary>
		/// Executes a given task.
		/// </summary>
		/// <param name="task">Task to be executed.</param>
		private void ExecuteNext(Task task)
		{
			// Notify the context the active task changed
			Context.OnTaskExecuted(this);

			// Setup the previous task
			task.PreviousTask = this;

			if (logger.IsDebugEnabled)
			{
				logger.Debug(
					string.Format("Executing \"{0}\" task of \"{1}\" workflow.",
					task.Name, task.Context.Name)
				);
			}

			Context.OnExecutingTask(task);

			// CurrentTask is assigned after OnExecutingTask and just before Execute.
			Context.CurrentTask = task;

			task.Execute();
		}

		/// <summary>
		/// Static method to return a task from a given ID string.
		/// </summary>
		/// <param name="context">Workflow context.</param>
		/// <param name="id">Task id.</param>
		public static Task GetTaskById(WorkflowContext context, string id)
		{
			// IDs are compared as Guid.ToString() text, which is lowercase and hyphenated. An id
			// in another format or case finds nothing.
			return context.Tasks.FirstOrDefault(t => t.ID.ToString() == id);
		}
		#endregion

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public object Clone()
		{
			// MemberwiseClone shares Context, PreviousTask and PreviousTransition with the source.
			// Only the two lists are rebuilt from clones of each item.
			Task clonedTask = MemberwiseClone() as Task;

			clonedTask.Variables = new List<WorkflowVariable>(ClonedVariables);
			clonedTask.Transitions = new List<Transition>(ClonedTransitions);

			return clonedTask;
		}

		private IEnumerable<WorkflowVariable> ClonedVariables
		{
			get
			{
				for (int i = 0; i < Variables.Count; i++)
				{
					yield return Variables[i].Clone() as WorkflowVariable;
				}
			}
		}

		private IEnumerable<Transition> ClonedTransitions
		{
			get
			{
				for (int i = 0; i < Transitions.Count; i++)
				{
					yield return Transitions[i].Clone() as Transition;
				}
			}
		}

		#region IDisposable Members
		private bool disposed = false;

		/// <summary>
		/// There is nothing to release. The flag only makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Dispose this task.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		~Task()
		{
			Dispose(false);
		}
		#endregion
	}
}
