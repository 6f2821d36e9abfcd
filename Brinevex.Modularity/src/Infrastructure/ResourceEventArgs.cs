/*
 * Names a resource to load and a theme that may be null.
 */
using System;

namespace Brinevex.Modularity.Infrastructure
{
    public class ResourceEventArgs : EventArgs
    {
        public Uri Uri { get; set; }

        public string Theme { get; set; }
    }
}
