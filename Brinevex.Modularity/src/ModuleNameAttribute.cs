using System;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Names the module that an assembly holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ModuleNameAttribute : Attribute
    {
        public ModuleNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
