using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Provides access to the list of modules.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// Occurs when an assembly is being loaded.
        /// </summary>
        event EventHandler<AssemblyLoadingEventArgs> AssemblyLoading;

        /// <summary>
        /// Occurs when module discover is started.
        /// </summary>
        event EventHandler<ModuleLoadingEventArgs> ModuleLoading;

        /// <summary>
        /// Occurs when module is loaded.
        /// </summary>
        event EventHandler<ModuleEventArgs> ModuleLoaded;

        /// <summary>
        /// Occurs when module dependencies is resolved.
        /// </summary>
        event EventHandler<ModuleEventArgs> ModuleDependenciesValidated;

        /// <summary>
        /// Occurs when module is removed from catalog.
        /// </summary>
        event EventHandler<ModuleEventArgs> ModuleRemoved;

        /// <summary>
        /// Gets or sets the list of modues.
        /// </summary>
        Collection<CatalogItem> Items { get; set; }

        /// <summary>
        /// Gets or sets missing dependency strategy.
        /// </summary>
        MissingDependencyStrategy MissingDependencyStrategy { get; set; }

        /// <summary>
        /// Initializes module catalog by finding modules.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Injects a catalog item to the catalog.
        /// </summary>
        /// <param name="item">Catalog item to add.</param>
        void Add(CatalogItem item);

        /// <summary>
        /// Gets catalog items which requires primary catalog item.
        /// </summary>
        /// <param name="catalogItem">Primary catalog item.</param>
        /// <returns>Module dependencies.</returns>
        IEnumerable<CatalogItem> GetDependentModules(CatalogItem catalogItem);
    }
}
