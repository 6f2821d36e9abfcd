using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Core;
using System;

namespace Brinevex.Pos.Management.Customers
{
    /// <summary>
    /// Defines customer plugin contract.
    /// </summary>
    public interface ICustomerPlugin : IVisualPlugin
    {
        /// <summary>
        /// Gets or sets customer.
        /// </summary>
        Customer Customer { get; set; }

        /// <summary>
        /// Saves new plugin.
        /// </summary>
        /// <returns>True if plugin was saved, otherwise false.</returns>
        bool Save();

        /// <summary>
        /// Action to be called before plugin is saved.
        /// </summary>
        void OnBeforeSave();
    }
}
