using System;

namespace Brinevex.Realm
{
    /// <summary>
    /// Marks a module as a licensed product: its product id in the licence, its name and whether it
    /// is required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LicensedModuleAttribute : Attribute
    {
        public LicensedModuleAttribute(string id, string name, bool isRequired)
        {
            Id = id;
            Name = name;
            IsRequired = isRequired;
        }

        public string Id { get; }

        public string Name { get; }

        public bool IsRequired { get; }
    }
}
