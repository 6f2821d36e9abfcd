using System;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Defines dependency to other modules.
    /// </summary>
    /// <example>
    /// This sample shows how to call the <see cref="ModuleDependencyAttribute"/> class.
    /// <code>
    /// [Module]
    /// [ModuleDependency(ModuleNames.SL)]
    /// [ModuleDependency(ModuleNames.PL)]
    /// public class FIModule : IModule {
    ///
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            // This must match the target's catalog Name, which is the Pluggable Name if set,
            // otherwise the type's full name.
            this.ModuleName = moduleName;
        }

        public string ModuleName { get; set; }
    }
}
