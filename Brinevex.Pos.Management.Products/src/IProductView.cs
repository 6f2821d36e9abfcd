using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// Edit panel for one product, resolved from the container; raises ProductChanged on both save
    /// and cancel.
    /// </summary>
    public interface IProductView : ICreateEditView
    {
        event EventHandler<ProductChangedEventArgs> ProductChanged;

        Product Product { get; set; }

        ProductGroupViewModel ParentGroup { get; set; }

        List<ProductGroupViewModel> ProductGroups { get; set; }
    }
}
