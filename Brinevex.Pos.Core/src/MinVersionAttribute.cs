using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The lowest program version a module runs on; a newer one is not loaded by an older program.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MinVersionAttribute : Attribute
    {
        public MinVersionAttribute(string version)
        {
            Version = new Version(version);
        }

        public Version Version { get; }
    }
}
