/*
 * Marks a class or method with a region name and an index, which defaults to zero.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class RegionAttribute : Attribute
    {
        public RegionAttribute(string name)
        {
            // An empty name is rejected too, with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }

        public string Name { get; set; }

        public int Index { get; set; }
    }
}
