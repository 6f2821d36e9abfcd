/*
 * Contract for the component that owns a module catalog, exposes the loaded modules and builds
 * instances from catalog items, reporting each loading, initialization, validation and removal
 * step through events.
 */
using System;
using System.Collections.Generic;

namespace Brinevex.Modularity
{
    public interface IModuleManager
    {
        event EventHandler<AssemblyLoadingEventArgs> AssemblyLoading;

        event EventHandler<ModuleLoadingEventArgs> ModuleLoading;

        event EventHandler<ModuleEventArgs> ModuleLoaded;

        event EventHandler<ModuleLoadingEventArgs> ModuleInitializing;

        event EventHandler<ModuleEventArgs> ModuleInitialized;

        event EventHandler<ModuleEventArgs> ModuleValidated;

        event EventHandler<ModuleEventArgs> ModuleRemoved;

        IModuleCatalog Catalog { get; }

        IEnumerable<IModule> Modules { get; }

        T CreateInstance<T>(CatalogItem item);

        void Initialize();

    }
}
