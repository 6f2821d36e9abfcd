using System;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Specifies custom module attributes. Every class that implements <see cref="IModule"/> should have this attribute.
    /// Without it class will not be included in the catalog.
    /// </summary>
    /// <example>
    /// This sample shows how to call the <see cref="ModuleAttribute"/> class.
    /// <code>
    /// [Module]
    /// public class CoreTender : IPluggable {
    ///
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleAttribute : PluggableAttribute
    {
        /// <summary>
        /// Defaults to Startup unless InitializeOnDemand is set.
        /// </summary>
        private InitializationType _initializationType = InitializationType.WhenAvailable;

        /// <summary>
        /// Gets initialization type.
        /// </summary>
        /// <value>Initialization type.</value>
        public override InitializationType InitializationType { get { return this._initializationType; } }

        /// <summary>
        /// Gets or sets whether plugin should be initialized on demand.
        /// </summary>
        public bool InitializeOnDemand
        {
            get
            {
                return this._initializationType == InitializationType.OnDemand;
            }
            set
            {
                this._initializationType = value ? InitializationType.OnDemand : InitializationType.WhenAvailable;
            }
        }
    }
}
