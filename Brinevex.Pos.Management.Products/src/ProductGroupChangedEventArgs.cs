/*
 * Event data for a product group edit, holding the mode, the group and a cancel flag; the parent
 * group can be set only within this assembly.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

using Brinevex.Pos.Management.Products.ViewModels;

namespace Brinevex.Pos.Management.Products
{
    public class ProductGroupChangedEventArgs : EventArgs
    {
        public EditMode EditMode { get; set; }

        public ProductGroup ProductGroup { get; set; }

        public bool IsCanceled { get; set; }

        public ProductGroupViewModel ParentGroup { get; internal set; }

    }
}
