using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Default module catalog that loads assemblies from directory recursively.
    /// </summary>
    /// <example>
    /// This sample shows how to call the <see cref="DirectoryModuleCatalog.DirectoryPath"/> property.
    /// <code>
    /// var catalog = new DirectoryModuleCatalog() { DirectoryPath = "path/to/modules" };
    /// catalog.Initialize();
    /// </code>
    /// </example>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        #region Fields
        string _directory;
        #endregion Fields

        public DirectoryModuleCatalog()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryModuleCatalog"/> class.
        /// </summary>
        /// <param name="directoryName">Directory name relative to current AppDomain directory.</param>
        public DirectoryModuleCatalog(string directoryName) : this()
        {
            // A relative name is resolved against the application base directory. An absolute path
            // replaces the base directory because of how Path.Combine works.
            this.DirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directoryName);
        }

        /// <summary>
        /// Gets or sets directory path to load modules from.
        /// </summary>
        /// <example>
        /// This sample shows how to call the <see cref="DirectoryPath"/> property.
        /// <code>
        /// catalog.DirectoryPath = "bin/modules";
        /// </code>
        /// </example>
        public string DirectoryPath
        {
            get
            {
                if (this._directory == null)
                {
                    // When no path is set, the default is a "Modules" folder under the application
                    // base directory.
                    this._directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modules");
                }
                return this._directory;
            }
            set
            {
                this._directory = value;
            }
        }

        /// <summary>
        /// Initializes catalog.
        /// </summary>
        public override void Initialize()
        {
            // All assemblies are loaded and added before validation, so dependencies can refer to
            // modules from any file.
            LoadAssemblies();

            this.ValidateCatalog();
        }

        /// <summary>
        /// Load assemblies from directory in DirectoryPath.
        /// </summary>
        /// <example>
        /// This sample shows how to call the <see cref="LoadAssemblies"/> method.
        /// <code>
        /// LoadAssemblies();
        /// </code>
        /// </example>
        private void LoadAssemblies()
        {
            if (!Directory.Exists(this.DirectoryPath))
            {
                // A missing folder yields an empty catalog rather than an error.
                return;
            }

            // Subfolders are included, so the same library placed in two folders is found twice.
            // Its types then produce duplicate names, and Add throws.
            var files = new List<string>(Directory.GetFiles(this.DirectoryPath, "*.dll", SearchOption.AllDirectories));

            var assemblies = new List<Assembly>();

            foreach (var file in files)
            {
                var args = new AssemblyLoadingEventArgs(file);

                this.RaiseAssemblyLoadingEvent(args);

                if (!args.Cancel)
                {
                    try
                    {
                        // LoadFrom loads into the process for its whole lifetime. Loaded
                        // assemblies cannot be unloaded.
                        assemblies.Add(Assembly.LoadFrom(file));
                    }
                    catch (BadImageFormatException)
                    {
                        // in some cases native libs are deployed and try to be loaded
                        // while this is harmless, it's better to avoid this earlier
                        continue;
                    }
                }
            }

            var typesFromAssemblies = assemblies.SelectMany(asm => GetTypesFrom(asm));

            foreach (var type in typesFromAssemblies)
            {
                var catalogItem = this.CreateCatalogItem(type);

                var args = new ModuleLoadingEventArgs { CatalogItem = catalogItem };

                this.RaiseModuleLoadingEvent(args);

                if (!args.Cancel)
                {
                    // Add throws ModularityException on a duplicate name, which aborts the rest of
                    // Initialize.
                    this.Add(catalogItem);

                    this.RaiseModuleLoadedEvent(args);
                }
            }
        }

        /// <summary>
        /// Creates <see cref="CatalogItem"/> based on specific type.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <returns>Catalog item.</returns>
        protected virtual CatalogItem CreateCatalogItem(Type type)
        {
            string name = type.FullName;

            // Without a Pluggable attribute, IModule types start at startup and all other types
            // are loaded on demand.
            InitializationType initializationType = typeof(IModule).IsAssignableFrom(type) ?
                InitializationType.WhenAvailable :
                InitializationType.OnDemand;

            string i18nKey = null;

            // A derived type inherits its base class's Pluggable attribute, including its Name.
            // Two such types would then collide on the same name.
            var attribute = type.GetCustomAttributes(typeof(PluggableAttribute), true).FirstOrDefault() as PluggableAttribute;

            if (attribute != null)
            {
                // Module and Plugin attributes leave Name null by default, so the full type name
                // is used.
                name = attribute.Name ?? type.FullName;
                initializationType = attribute.InitializationType;
                i18nKey = attribute.I18nKey;
            }

            var catalogItem = new CatalogItem
            {
                InitializationType = initializationType,
                Name = name,
                Type = type,
                State = ModuleState.Ready,
                I18nKey = i18nKey
            };

            // Dependencies come from base classes and interfaces as well as the type itself, and
            // repeats are dropped.
            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>(true))
            {
                // Check if current module depends on itself.
                if (dependency.ModuleName == catalogItem.Name)
                {
                    throw new CircularReferenceException(
                        string.Format("Module cannot depend on itself. Circular dependency detected on {0}.",
                        catalogItem.Name));
                }

                if (!catalogItem.Dependencies.Contains(dependency.ModuleName))
                {
                    catalogItem.Dependencies.Add(dependency.ModuleName);
                }
            }

            return catalogItem;
        }

        /// <summary>
        /// Gets known types from assembly.
        /// </summary>
        /// <param name="asm">Assembly to parse types from.</param>
        /// <returns>List of classes that implements <see cref="IPluggable"/>.</returns>
        private static IEnumerable<Type> GetTypesFrom(Assembly asm)
        {
            Type[] exportedTypes = null;
            try
            {
                // If the assembly's types cannot be resolved, the exception is written to the
                // console and the assembly contributes no types.
                exportedTypes = asm.GetExportedTypes();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            if (exportedTypes != null && exportedTypes.Any())
            {
                // Checks to see if the type is NOT an 
                // Interface or Abstract
                var availabletypes = exportedTypes.Where(t => !t.IsAbstract && !t.IsInterface)
                    .Where(t => typeof(IPluggable).IsAssignableFrom(t));

                foreach(var type in availabletypes)
                {
                    yield return type;
                }
            }
        }
    }
}
