/*
 * Starts the point-of-sale application: Run reports progress, loads workflow definitions,
 * registers core services, loads modules and type mappings, then executes the bootstrap workflow.
 * Module loading is screened by assembly compatibility and minimum-version checks, and rejected
 * assemblies are handed to the workflow as the INCOMPATIBLE_PLUGINS variable. While the workflow
 * runs, task events are relayed as ProgressChanged, InnerProgressChanged and Error. When it
 * completes without cancel, BootstrapCompletedEvent is published and the main "Brinevex.Pos"
 * workflow is queued at idle priority. When it is canceled, Error is raised with the exception
 * stored in the workflow.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Common.Services;
using Brinevex.Pos.Common;
using Brinevex.Workflow;
using Brinevex.Pos.Core.Validation.Compatibility;
using Brinevex.Pos.Core;
using Brinevex.Pos.Common.Tasks;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Brinevex.Pos
{
	public class Bootstrap : IDisposable
	{
		private static readonly ILogger logger = LoggerFactory.GetLogger<Bootstrap>();

		private const string BOOTSTRAP_WORKFLOW_NAME = "Brinevex.Pos.Bootstrap";

		/// <summary>
		/// IDs of tasks already reported, so a task that executes again does not produce a second
		/// progress message.
		/// </summary>
		private List<Guid> executedTasksList = new List<Guid>();
		/// <summary>
		/// Full names of assemblies scanned after a module load, so an assembly holding several
		/// modules is scanned once; the global scan does not add to this list.
		/// </summary>
		private List<string> scannedAssemblies = new List<string>();
		/// <summary>
		/// Filled by OnAssemblyLoading during manager.Initialize and later passed to the bootstrap
		/// workflow.
		/// </summary>
		private List<AssemblyCompatibilityInfo> incompatiblePlugins = new List<AssemblyCompatibilityInfo>();

		/// <summary>
		/// Entry assembly version that each module's MinVersionAttribute is compared against.
		/// </summary>
		private static readonly Version currentApplicationVersion = Assembly.GetEntryAssembly().GetName().Version;

		public event EventHandler<BootstrapProgressEventArgs> ProgressChanged;
		/// <summary>
		/// Relays progress reported from inside BootstrapTaskBase tasks, while ProgressChanged
		/// carries one message per task.
		/// </summary>
		public event EventHandler<BootstrapProgressEventArgs> InnerProgressChanged;

		/// <summary>
		/// Raised once before the workflow executes, with the task count used to size the progress
		/// display.
		/// </summary>
		public event EventHandler<BootstrapProgressEventArgs> Loaded;
		public event EventHandler<BootstrapErrorEventArgs> Error;

		private static WorkflowExecutor GetWorkflowExecutor()
		{
			return BrinevexContainer.Resolve<WorkflowExecutor>();
		}

		private void ReportProgress(string message)
		{
			ProgressChanged?.Invoke(this, new BootstrapProgressEventArgs(message));
		}

		private void LoadApplicationDependencies()
		{
			// Initialize modules
			ReportProgress(TranslationService.GetTranslation("Bootstrap.Load.Components"));
			var manager = new ModuleManager();
			// The locator is registered in the container so later code can find plugin items such
			// as translation providers and discount plugins.
			var provider = new ItemsLocator(manager);

			BrinevexContainer.Register<IModuleManager>(manager);
			BrinevexContainer.Register(provider);
			BrinevexContainer.Register<IDialogService>(new DialogService());
			BrinevexContainer.RegisterType<ISecurityService, SecurityService>();

			// Scan for modules in main app
			// Used facades are registered in global container
			ScanGlobalTypeMappings();

			ReportProgress(TranslationService.GetTranslation("Bootstrap.Load.Modules"));

			// Load and initialize modules
			manager.AssemblyLoading += OnAssemblyLoading;
			manager.ModuleLoaded += OnModuleLoaded;
			manager.ModuleLoading += OnModuleLoading;
			manager.ModuleRemoved += OnModuleRemoved;
			// Initialize raises the attached events while it loads, and they are detached right
			// after, so the checks apply only to this startup pass.
			manager.Initialize();
			manager.AssemblyLoading -= OnAssemblyLoading;
			manager.ModuleLoading -= OnModuleLoading;
			manager.ModuleLoaded -= OnModuleLoaded;
			manager.ModuleRemoved -= OnModuleRemoved;

			ApplicationModulesInitializer.InitializeWith(manager);

			// Runs after modules load, so translation providers supplied by modules are found.
			LoadCustomTranslations(provider);
		}

		private void OnAssemblyLoading(object sender, AssemblyLoadingEventArgs e)
		{
			var result = CompatibilityValidator.Validate(e.FileName);

			// A cancel stops the manager from loading the file, and its compatibility info is kept
			// for the workflow.
			e.Cancel = !result.IsCompatible;

			if (e.Cancel)
			{
				logger.Warning("Incompatible assembly detected at " + result.CompatibilityInfo.Path + " and will be removed.");

				incompatiblePlugins.Add(result.CompatibilityInfo);
			}
		}

		private void OnModuleRemoved(object sender, ModuleEventArgs e)
		{
			logger.Warning("Module " + e.CatalogItem.Name + " removed because of missing dependencies. Registered dependencies: " + string.Join(",", e.CatalogItem.Dependencies));
		}

		private void OnModuleLoading(object sender, ModuleLoadingEventArgs e)
		{
			// Modules without MinVersionAttribute load unconditionally.
			var minVersion = e.CatalogItem.Type.GetCustomAttributes<MinVersionAttribute>(true).FirstOrDefault();

			if (minVersion is null)
			{
				return;
			}

			if (logger.IsDebugEnabled)
			{
				logger.Debug($"Inspecting {e.CatalogItem.Name} for version {minVersion.Version}...");
			}

			// Cancel if module requires version that is newer then current application
			var canLoadModule = minVersion.Version.CompareTo(currentApplicationVersion) <= 0;

			if (!canLoadModule)
			{
				logger.Warning($"Minimum version constraint failed for {e.CatalogItem.Name} and it will be removed. Version {minVersion.Version} is greater then current app version {currentApplicationVersion}.");
			}

			e.Cancel = !canLoadModule;
		}

		private void OnModuleLoaded(object sender, ModuleEventArgs e)
		{
			logger.Debug($"Module {e.CatalogItem.Name} loaded.");

			// Scan in case new assembly was loaded
			if (!scannedAssemblies.Contains(e.CatalogItem.Type.Assembly.FullName))
			{
				scannedAssemblies.Add(e.CatalogItem.Type.Assembly.FullName);

				ScanTypeMappings(e.CatalogItem.Type.Assembly);
			}
		}

		private void ScanGlobalTypeMappings()
		{
			ReportProgress(TranslationService.GetTranslation("Bootstrap.Load.ScanTypes"));

			// Load GLOBAL contracts mappings
			Directory.GetFiles(new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName, "*.dll", System.IO.SearchOption.TopDirectoryOnly)
				// Only Brinevex files
				.Where(x => x.Remove(0, x.LastIndexOf(Path.DirectorySeparatorChar) + 1).StartsWith("Brinevex.Pos", StringComparison.OrdinalIgnoreCase)).ToList().ForEach(file =>
				{
					logger.Debug($"Scanning shared assembly {file} for exported types...");
					ScanTypeMappings(Assembly.LoadFrom(file));
				});
		}

		private void ScanTypeMappings(Assembly assembly)
		{
			logger.Debug($"Scanning for exported type mappings in {assembly.FullName} assembly.");

			var mappedTypes = assembly.GetExportedTypes().Where(x => x.GetCustomAttributes<MapTypeAttribute>(true).Any());

			if (mappedTypes.Any())
			{
				mappedTypes.ToList().ForEach(type =>
				{
					// A type carrying several MapTypeAttribute entries is registered only for the
					// first one.
					var attribute = type.GetCustomAttributes<MapTypeAttribute>().First();

					var contractType = attribute.ContractType;

					logger.Debug($"Map type {contractType.FullName} to {type.FullName}.");

					BrinevexContainer.RegisterType(contractType, type);
				});
			}
		}

		private void LoadCustomTranslations(ItemsLocator itemsProvider)
		{
			var items = itemsProvider.GetItems<ITranslationProvider>();

			// Sorts ascending by OrderAttribute.Order, and providers without the attribute sort as
			// int.MinValue, so they initialize first.
			foreach (var item in items.OrderBy(t => t.GetType().GetCustomAttributes<OrderAttribute>().FirstOrDefault()?.Order ?? int.MinValue))
			{
				logger.Debug("Initializing custom translation provider " + item.GetType().FullName);

				item.Initialize();
			}
		}

		private void OnWorkflowTaskExecuting(object sender, TaskEventArgs e)
		{
			// View tasks get no keyboard change and no progress message.
			if (e.Task is BrinevexViewTask)
			{
				return;
			}

			// Close keyboard in case it' open
			EventAggregator.Instance.GetEvent<KeyboardEvent>().Publish(new KeyboardVisibilityPayload(false));

			// Custom message in bootstrap task or fall to task name if no message
			var displayMessage = (e.Task is BootstrapTaskBase) ? ((BootstrapTaskBase)e.Task).Message : GetDisplayMessageFromTaskVariable(e.Task) ?? e.Task.Name;

			if (e.Task is EndTask)
			{
				displayMessage = TranslationService.GetTranslation("Bootstrap.Completed");
			}
			else if (e.Task is AbortTask)
			{
				displayMessage = TranslationService.GetTranslation("Bootstrap.Error");
			}

			if (!executedTasksList.Contains(e.Task.ID))
			{
				executedTasksList.Add(e.Task.ID);

				ReportProgress(displayMessage);
			}
		}

		private static string GetDisplayMessageFromTaskVariable(Task task)
		{
			// Returns null for a missing or empty variable so the caller falls back to the task
			// name; otherwise the variable is used as a translation key.
			if (string.IsNullOrEmpty(task.GetVariable<string>("DisplayMessage")))
			{
				return null;
			}

			return TranslationService.GetTranslation(task.GetVariable<string>("DisplayMessage"));
		}

		private void OnWorkflowCompleted(WorkflowContext sender, WorkflowContextEventArgs e)
		{
			// Handlers are detached first so this runs once per workflow context.
			sender.Completed -= OnWorkflowCompleted;
			sender.TaskExecuting -= OnWorkflowTaskExecuting;

			var payload = new BootstrapEventPayload
			{
				IsCanceled = e.Cancel,
				InnerException = sender.GetVariable<Exception>("BOOTSTRAP_EXCEPTION"),
			};

			if (!e.Cancel)
			{
				// Unsubscribe before launching app
				sender.Tasks.Where(x => x is BootstrapTaskBase).Cast<BootstrapTaskBase>().ToList().ForEach(task =>
				{
					task.ProgressChanged -= OnTaskProgressChanged;
					task.Error -= OnTaskError;
				});

				try
				{
					EventAggregator.Instance.GetEvent<BootstrapCompletedEvent>().Publish(payload);

					// ApplicationIdle queues the main workflow until the dispatcher has finished
					// its pending higher-priority work.
					Application.Current.Dispatcher.BeginInvoke(new Action(() =>
					{
						GetWorkflowExecutor().Execute(new WorkflowExecutorPayload("Brinevex.Pos"));
					}), DispatcherPriority.ApplicationIdle);
				}
				catch (Exception ex)
				{
					logger.Error(ex);

					// A failure goes to Error subscribers, and without any subscriber it is
					// rethrown, which also skips Dispose.
					if (Error != null)
					{
						Error(this, new BootstrapErrorEventArgs(ex));
					}
					else
					{
						throw;
					}
				}

				Dispose();
			}
			else
			{
				// The exception may be null when the workflow was canceled without storing one.
				Error?.Invoke(this, new BootstrapErrorEventArgs(payload.InnerException));
			}
		}

		private void OnTaskProgressChanged(object sender, BootstrapProgressEventArgs e)
		{
			InnerProgressChanged?.Invoke(this, e);
		}

		private void OnTaskError(object sender, BootstrapErrorEventArgs e)
		{
			Error?.Invoke(this, e);
		}

		private void OnRegistrationWorkflowExecutionCompleted(object sender, WorkflowExecutorEventArgs e)
		{
			((WorkflowExecutor)sender).WorkflowExecutionCompleted -= OnRegistrationWorkflowExecutionCompleted;

			// Cancel means app is closed/shutdown
			if (e.WorkflowContext.IsCanceled)
			{
				Application.Current.Shutdown();
			}
			else
			{
				EventAggregator.Instance.GetEvent<ViewRequestEvent>().Publish(
					new ViewRequestPayload("/Brinevex.Pos.Presentation;component/Views/Bootstrap/BootstrapLoader.xaml", false));
			}
		}

		private void RunBootstrapWorkflow()
		{
			using (var context = WorkflowManager.GetInstance(BOOTSTRAP_WORKFLOW_NAME))
			{
				// AbortTask and view tasks are left out because they report no regular progress
				// step.
				var numberOfTasks = context.Tasks.Where(x => !(x is AbortTask) && !(x is BrinevexViewTask)).Count();

				Loaded?.Invoke(this, new BootstrapProgressEventArgs
				{
					ProgressMaximum = numberOfTasks + 3, // fake +3 number to avoid 100% progress till the end
					Workflow = context
				});

				// Subscribe task events
				context.Tasks.Where(x => x is BootstrapTaskBase).Cast<BootstrapTaskBase>().ToList().ForEach(task =>
				{
					task.ProgressChanged += OnTaskProgressChanged;
					task.Error += OnTaskError;
				});

				// Handlers are attached before Execute; the context is disposed when Execute
				// returns and the using block ends.
				context.TaskExecuting += OnWorkflowTaskExecuting;
				context.Completed += OnWorkflowCompleted;

				context.SetVariable("INCOMPATIBLE_PLUGINS", incompatiblePlugins);

				GetWorkflowExecutor().Execute(new WorkflowExecutorPayload(context));
			}
		}

		public void Run()
		{
			ReportProgress(TranslationService.GetTranslation("Bootstrap.Initializing"));

			WorkflowManager.Load();

			// Module loading finishes before the workflow starts, so incompatible plugins are
			// already collected when INCOMPATIBLE_PLUGINS is set.
			LoadApplicationDependencies();

			// Start bootstrap workflow application
			RunBootstrapWorkflow();
		}

		#region Dispose logic

		/// <summary>
		/// Only suppresses finalization; no fields are released.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
