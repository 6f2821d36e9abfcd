using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Products.ViewModels;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// Edit panel for one product group, resolved from the container; raises ProductGroupChanged
    /// on both save and cancel.
    /// </summary>
    public interface IProductGroupView : ICreateEditView
    {
        event EventHandler<ProductGroupChangedEventArgs> ProductGroupChanged;

        ProductGroup Group { get; set; }

        ProductGroupViewModel ParentGroup { get; set; }

        List<ProductGroupViewModel> ProductGroups { get; set; }
    }
}
