/*
 * Event data for a product edit: the edit mode, the product, its group view model and a settable
 * cancel flag.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;
using Brinevex.Pos.Management.Products.ViewModels;

namespace Brinevex.Pos.Management.Products
{
    public class ProductChangedEventArgs : EventArgs
    {
        public EditMode EditMode { get; set; }

        public Product Product { get; set; }

        public ProductGroupViewModel ProductGroupViewModel { get; set; }

        public bool IsCanceled { get; set; }
    }
}
