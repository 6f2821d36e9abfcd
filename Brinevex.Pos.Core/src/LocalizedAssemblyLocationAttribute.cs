using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Names the folder, relative to the application, that holds a module's language files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LocalizedAssemblyLocationAttribute : Attribute
    {
        public LocalizedAssemblyLocationAttribute(string location)
        {
            Location = location;
        }

        public string Location { get; }
    }
}
