/*
 * Event data naming the catalog item a module event concerns.
 */
using System;

namespace Brinevex.Modularity
{
    public class ModuleEventArgs : EventArgs
    {
        public CatalogItem CatalogItem { get; set; }
    }
}
