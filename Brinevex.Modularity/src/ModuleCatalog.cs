using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Base abstract class for module catalog.
    /// </summary>
    public abstract class ModuleCatalog : IModuleCatalog
    {
        #region Fields
        /// <summary>
        /// By default, items with missing dependencies are silently dropped during validation
        /// rather than causing a failure.
        /// </summary>
        private MissingDependencyStrategy _missingDependencyStrategy = MissingDependencyStrategy.Remove;
        private Collection<CatalogItem> _items;
        #endregion Fields

        /// <summary>
        /// Occurs when assembly is about to be loaded.
        /// </summary>
        public event EventHandler<AssemblyLoadingEventArgs> AssemblyLoading;
        /// <summary>
        /// Occurs when module is about to be loaded.
        /// </summary>
        public event EventHandler<ModuleLoadingEventArgs> ModuleLoading;
        /// <summary>
        /// Occurs when module is loaded.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleLoaded;
        /// <summary>
        /// Occurs when module dependencies are validated and module can be loaded using <see cref="IModuleManager.LoadModule(string)"/>.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleDependenciesValidated;
        /// <summary>
        /// Occurs when module is removed from the catalog. This might happen is module has missing dependencies and <see cref="ModuleCatalog.MissingDependencyStrategy"/> is set to <see cref="MissingDependencyStrategy.Remove"/>
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleRemoved;

        /// <summary>
        /// The getter creates the collection on first access, so it never returns null unless the
        /// setter was given null.
        /// </summary>
        public Collection<CatalogItem> Items
        {
            get
            {
                if (this._items == null)
                {
                    this._items = new Collection<CatalogItem>();
                }

                return this._items;
            }
            set
            {
                this._items = value;
            }
        }

        /// <summary>
        /// Gets or sets missing dependency strategy. Default is <see cref="MissingDependencyStrategy.Remove"/>
        /// </summary>
        /// <example>
        /// This sample shows how to call the <see cref="MissingDependencyStrategy"/> property.
        /// <code>
        /// catalog.MissingDependencyStrategy = MissingDependencyStrategy.ThrowException;
        /// </code>
        /// </example>
        public MissingDependencyStrategy MissingDependencyStrategy
        {
            get
            {
                return this._missingDependencyStrategy;
            }
            set
            {
                this._missingDependencyStrategy = value;
            }
        }

        public abstract void Initialize();

        /// <summary>
        /// Add catalog item.
        /// </summary>
        /// <param name="moduleInfo"></param>
        public virtual void Add(CatalogItem moduleInfo)
        {
            // Names are unique regardless of case, so "Core" and "core" collide. The comparison
            // calls Equals on each existing item's Name, so an item with a null name already in
            // the catalog throws here.
            if (this.Items.Any(x => x.Name.Equals(moduleInfo.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ModularityException(string.Format("Duplicated module name. Module {0} already exists.", moduleInfo.Name));
            }
            this.Items.Add(moduleInfo);
        }

        /// <summary>
        /// Validates if module or plugin has all dependencies already added to the catalog.
        /// </summary>
        /// <param name="catalogItem">Catalog item to validate.</param>
        /// <returns><c>true</c> if has all dependencies, otherwise <c>false</c></returns>
        public virtual bool AreAllDependenciesAvailable(CatalogItem catalogItem)
        {
            if (catalogItem == null)
            {
                throw new ArgumentNullException("catalogItem");
            }

            // if no dependencies
            if (!catalogItem.HasDependencies)
            {
                return true;
            }
            else
            {
                // get all items that all dependent modules
                return catalogItem.Dependencies.All(dependency => this.Items.Any(x => x.Name.Equals(dependency, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Gets modules that depend on specified module.
        /// </summary>
        /// <param name="catalogItem">Catalog item to check for.</param>
        /// <returns>Modules that depend on specified item.</returns>
        public virtual IEnumerable<CatalogItem> GetDependentModules(CatalogItem catalogItem)
        {
            // This returns the items that the given item depends on, despite the method name. The
            // match ignores case, like AreAllDependenciesAvailable.
            return this.Items.Where(dependantModule => catalogItem.Dependencies.Contains(dependantModule.Name, StringComparer.OrdinalIgnoreCase));
        }

        protected virtual void RaiseModuleLoadingEvent(ModuleLoadingEventArgs e)
        {
            ModuleLoading?.Invoke(this, e);
        }

        protected virtual void RaiseModuleLoadedEvent(ModuleEventArgs e)
        {
            ModuleLoaded?.Invoke(this, e);
        }

        protected virtual void RaiseModuleDependenciesValidatedEvent(CatalogItem item)
        {
            ModuleDependenciesValidated?.Invoke(this, new ModuleEventArgs { CatalogItem = item });
        }

        protected virtual void RaiseModuleRemovedEvent(CatalogItem item)
        {
            ModuleRemoved?.Invoke(this, new ModuleEventArgs { CatalogItem = item });
        }

        /// <summary>
        /// Raises the <see cref="AssemblyLoading"/> event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected virtual void RaiseAssemblyLoadingEvent(AssemblyLoadingEventArgs e)
        {
            this.AssemblyLoading?.Invoke(this, e);
        }

        /// <summary>
        /// Validates catalog and its items.
        /// </summary>
        protected virtual void ValidateCatalog()
        {
            // This check runs before missing dependencies are removed, so it also considers items
            // that ValidateDependencies would later drop.
            ValidateDependenciesInitializationType();

            ValidateDependencies();
        }

        /// <summary>
        /// Validate dependencies.
        /// </summary>
        private void ValidateDependencies()
        {
            // The loop iterates over a snapshot because items are removed from Items during the
            // loop.
            var copy = this.Items.ToList();

            foreach (var item in copy)
            {
                // A removal starts the check again, so an item checked before the one it
                // depends on was removed goes too.
                if (!this.AreAllDependenciesAvailable(item))
                {
                    // Any strategy other than Remove or Throw leaves the item in place and raises
                    // no event for it.
                    if (this.MissingDependencyStrategy == MissingDependencyStrategy.Remove)
                    {
                        this.Items.Remove(item);

                        this.RaiseModuleRemovedEvent(item);

                        this.ValidateDependencies();

                        return;
                    }
                    else if (this.MissingDependencyStrategy == MissingDependencyStrategy.ThrowException)
                    {
                        throw new MissingDependenciesException(string.Format(
                        "Module \"{0}\" depends on following modules: {1}",
                        item.Name,
                        string.Join(", ", item.Dependencies)));
                    }
                }
                else
                {
                    this.RaiseModuleDependenciesValidatedEvent(item);
                }
            }
        }

        /// <summary>
        /// Validates dependencies initialization type.
        /// </summary>
        private void ValidateDependenciesInitializationType()
        {
            // find startup items that have an initialize on demand item as dependency
            var offendingItem = this.Items
                .FirstOrDefault(m => m.InitializationType == InitializationType.WhenAvailable &&
                    this.GetDependentModules(m).Any(dependency => dependency.InitializationType == InitializationType.OnDemand));

            if (offendingItem != null)
            {
                throw new MissingDependenciesException(string.Format("Module {0} depends on an OnDemand module.", offendingItem.Name))
                {
                    ModuleName = offendingItem.Name
                };
            }
        }
    }
}
