using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Products
{
    /// <summary>
    /// Edit panel for one tax, resolved from the container; raises TaxChanged on both save and
    /// cancel.
    /// </summary>
    public interface ITaxView : ICreateEditView
    {
        event EventHandler<TaxChangedEventArgs> TaxChanged;

        Tax Tax { get; set; }
    }
}
