/*
 * Event data carrying the selected export plugin, which is set only once, through the constructor.
 */
using Brinevex.Pos.Core;
using System;

namespace Brinevex.Pos.Management.Products
{
    public class ProductExportSelectedEventArgs : EventArgs
    {
        public ProductExportSelectedEventArgs(IExportPlugin instance)
        {
            ExportInstance = instance;
        }

        public IExportPlugin ExportInstance { get; private set; }
    }
}
