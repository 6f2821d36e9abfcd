using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Module loader that initializes them before loading.
    /// </summary>
    public class ModuleManager : IModuleManager, IDisposable
    {
        /// <summary>
        /// Event raised on assembly loading.
        /// </summary>
        public event EventHandler<AssemblyLoadingEventArgs> AssemblyLoading;

        /// <summary>
        /// Event raised when module is being loaded.
        /// </summary>
        public event EventHandler<ModuleLoadingEventArgs> ModuleLoading;

        /// <summary>
        /// Event raised when module is loaded.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleLoaded;

        /// <summary>
        /// Event raised when module is being initialized.
        /// </summary>
        public event EventHandler<ModuleLoadingEventArgs> ModuleInitializing;

        /// <summary>
        /// Event raised when module is initialized.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleInitialized;

        /// <summary>
        /// Event raised when module is validated.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleValidated;

        /// <summary>
        /// Event raised when module is removed.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleRemoved;

        /// <summary>
        /// Initializes a new instance of <see cref="ModuleManager"/>.
        /// </summary>
        public ModuleManager() : this(new DirectoryModuleCatalog())
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ModuleManager" /> class.
        /// </summary>
        /// <param name="moduleCatalog"><see cref="IModuleCatalog" /> that is used to retrieve the <see cref="IModule">Modules</see> to be loaded by the <see cref="ModuleManager" />.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the <paramref name="moduleCatalog" /> is <see langword="null" />.</exception>
        public ModuleManager(IModuleCatalog moduleCatalog)
        {
            
            // The check runs before subscribing, because a null catalog would fail there with a
            // less specific exception.
            if (moduleCatalog == null)
            {
                throw new ArgumentNullException(nameof(moduleCatalog)); 
            }

            this.moduleCatalog = moduleCatalog;

            // Catalog events are re-raised with this manager as the sender. Dispose removes these
            // same handlers so the catalog no longer holds a reference to the manager.
            this.moduleCatalog.AssemblyLoading += OnAssemblyLoading;
            this.moduleCatalog.ModuleLoading += OnModuleLoading;
            this.moduleCatalog.ModuleLoaded += OnModuleLoaded;
            this.moduleCatalog.ModuleDependenciesValidated += OnModuleValidated;
            this.moduleCatalog.ModuleRemoved += OnModuleRemoved;
        }

        private IModuleCatalog moduleCatalog;
        private readonly Dictionary<string, IModule> liveInstances = new Dictionary<string, IModule>();

        /// <summary>
        /// Gets module catalog
        /// </summary>
        public IModuleCatalog Catalog => moduleCatalog;

        /// <summary>
        /// Gets initialized modules.
        /// </summary>
        /// <value>If there are any module in <see cref="ModuleState.Initialized"/> state.</value>
        public IEnumerable<IModule> Modules => liveInstances.Values;

        /// <summary>
        /// Creates module instance.
        /// </summary>
        /// <typeparam name="T">Type to cast the instance.</typeparam>
        /// <param name="type">Type to create instance of.</param>
        /// <returns>Instance casted as a specified type.</returns>
        private T CreateInstance<T>(Type type)
        {
            // The type needs a public parameterless constructor. The cast throws
            // InvalidCastException if the type does not implement T.
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Checks if all dependencies of a specified module are available.
        /// </summary>
        /// <param name="catalogItem">Catalog item to check dependencies for.</param>
        private bool AreAllDependenciesAvailable(CatalogItem catalogItem)
        {
            if (!catalogItem.HasDependencies)
            {
                return true;
            }

            // Dependencies are matched by name, ignoring case, against every catalog item. A
            // dependency counts as available even if it was never initialized or its
            // initialization was canceled.
            var modules = Catalog.Items.Select(x => x.Name).ToArray();
            return catalogItem.Dependencies.All(dependency => modules.Contains(dependency, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Initializes module.
        /// </summary>
        /// <param name="item">Catalog item to initalize module for.</param>
        /// <remarks>
        /// <see cref="ModuleState"/> must be set to <see cref="ModuleState.Ready"/> or <see cref="ModuleState.InitializationCanceled"/> for the specified module to be initialized.
        /// </remarks>
        private void InitializeModule(CatalogItem item)
        {

            // Only Ready or InitializationCanceled items proceed, so a canceled module can be
            // retried later, for example on demand. Any other state is a silent no-op.
            if (item.State == ModuleState.Ready || item.State == ModuleState.InitializationCanceled)
            {
                item.State = ModuleState.Initializing;

                var e = new ModuleLoadingEventArgs
                {
                    CatalogItem = item
                };

                // Handlers may set Cancel before any instance is created.
                OnModuleInitializing(e);

                if (!e.Cancel)
                {
                    var module = CreateInstance<IModule>(item.Type);

                    // The instance is stored before Initialize runs, so it appears in Modules even
                    // if Initialize throws. In that case the state stays Initializing and later
                    // calls skip the item. A duplicate name throws ArgumentException from Add,
                    // which also leaves the state as Initializing.
                    liveInstances.Add(item.Name, module);
                    module.Initialize();

                    item.State = ModuleState.Initialized;

                    OnModuleInitialized(e);
                }
                else
                {
                    item.State = ModuleState.InitializationCanceled;
                }
            }
        }

        /// <summary>
        /// Disposes instance.
        /// </summary>
        /// <param name="disposing">Value indicating whether <see cref="IDisposable"/> is being disposed.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                moduleCatalog.AssemblyLoading -= OnAssemblyLoading;
                moduleCatalog.ModuleRemoved -= OnModuleRemoved;
                moduleCatalog.ModuleLoaded -= OnModuleLoaded;
                moduleCatalog.ModuleLoading -= OnModuleLoading;
                moduleCatalog.ModuleDependenciesValidated -= OnModuleValidated;

                // Tracked instances are only forgotten here. Nothing calls into the modules
                // themselves.
                liveInstances.Clear();
            }
        }

        /// <summary>
        /// Initializes <see cref="ModuleManager"/> internally.
        /// </summary>
        protected virtual void InitializeInternal()
        {
            InitializeWhenAvailableModules();
        }

        /// <summary>
        /// Initializes modules marked with <see cref="InitializationType.WhenAvailable"/>.
        /// </summary>
        protected virtual void InitializeWhenAvailableModules()
        {
            using (
                var sorter =
                    new DependencySorter(
                        moduleCatalog.Items.Where(m => m.InitializationType == InitializationType.WhenAvailable)))
            {

                var items = sorter.Sort().ToList();

                var firstRun = true;

                // Each pass starts from the first Ready item again and stops after one
                // initialization. The loop ends when a full pass initializes nothing. For example,
                // with sorted items A and B, where B depends on A, pass 1 initializes A, pass 2
                // initializes B, and pass 3 finds nothing and exits.
                while (firstRun)
                {

                    firstRun = false;

                    // Canceled items become InitializationCanceled and drop out of this filter, so
                    // a cancel cannot make the loop repeat forever. Items whose dependencies are
                    // not in the catalog stay Ready and are skipped on every pass.
                    foreach (var item in items.Where(m => m.State == ModuleState.Ready))
                    {
                        // A value of true means every dependency name exists in the catalog.
                        var hasMissingDependencies = AreAllDependenciesAvailable(item);

                        if (item.State != ModuleState.Initialized && hasMissingDependencies)
                        {
                            InitializeModule(item);
                            firstRun = true;

                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.AssemblyLoading"/> event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e"><see cref="AssemblyLoadingEventArgs"/> instance.</param>
        protected virtual void OnAssemblyLoading(object sender, AssemblyLoadingEventArgs e)
        {
            AssemblyLoading?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleInitializing"/> event.
        /// </summary>
        /// <param name="e"><see cref="ModuleLoadingEventArgs"/> instance.</param>
        protected virtual void OnModuleInitializing(ModuleLoadingEventArgs e)
        {
            ModuleInitializing?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleInitialized"/> event.
        /// </summary>
        /// <param name="e"><see cref="ModuleEventArgs"/> instance.</param>
        protected virtual void OnModuleInitialized(ModuleEventArgs e)
        {
            ModuleInitialized?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleLoading"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e"><see cref="ModuleLoadingEventArgs"/> instance.</param>
        protected virtual void OnModuleLoading(object sender, ModuleLoadingEventArgs e)
        {
            ModuleLoading?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleLoaded"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e"><see cref="ModuleEventArgs"/> instance.</param>
        protected virtual void OnModuleLoaded(object sender, ModuleEventArgs e)
        {
            ModuleLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleValidated"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e"><see cref="ModuleEventArgs"/> instance.</param>
        protected virtual void OnModuleValidated(object sender, ModuleEventArgs e)
        {
            ModuleValidated?.Invoke(this, e);
        }

        /// <summary>
        /// Raises <see cref="ModuleManager.ModuleRemoved"/> event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e"><see cref="ModuleEventArgs"/> instance.</param>
        protected virtual void OnModuleRemoved(object sender, ModuleEventArgs e)
        {
            ModuleRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes module manager. This initializes the catalog, resolves dependencies and initializes modules that are not initialized yet.
        /// When item initialization is canceled the state is changed to <see cref="ModuleState.InitializationCanceled"/>.
        /// </summary>
        public virtual void Initialize()
        {
            // The catalog must be initialized first so that Items is populated before the modules
            // are sorted.
            moduleCatalog.Initialize();

            InitializeInternal();
        }

        /// <summary>
        /// Creates instance of specified item.
        /// </summary>
        /// <typeparam name="T">Type to cast the instance.</typeparam>
        /// <param name="item">Catalog item to create instance or initialize module for.</param>
        /// <exception cref="MissingDependenciesException">Thrown when module has missing dependencies.</exception>
        public virtual T CreateInstance<T>(CatalogItem item)
        {
            // On-demand modules are created once and then served from liveInstances. If
            // initialization is canceled or the state blocks it, nothing is stored and the lookup
            // throws KeyNotFoundException.
            if (item.InitializationType == InitializationType.OnDemand && item.IsModule)
            {
                InitializeModule(item);
                return (T)liveInstances[item.Name];
            }

            // Other items get a new instance on every call, and that instance is not tracked in
            // liveInstances.
            if (!AreAllDependenciesAvailable(item))
            {
                throw new MissingDependenciesException() { ModuleName = item.Name };
            }

            return CreateInstance<T>(item.Type);
        }

        /// <summary>
        /// Disposes instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
