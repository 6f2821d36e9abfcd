using System;

namespace Brinevex.Pos.Core.Attributes
{
    /// <summary>
    /// Specified a plugin version, after which the plugin needs to be revalidated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class VersionChangeAttribute : Attribute
    {
        /// <summary>
        /// Leaves Version null; it can still be set through the property. Only one of these is
        /// allowed per class.
        /// </summary>
        public VersionChangeAttribute() { }

        public VersionChangeAttribute(string version)
        {
            this.Version = version;
        }

        /// <summary>
        /// Gets or sets version. 
        /// </summary>
        public string Version { get; set; }
    }
}
