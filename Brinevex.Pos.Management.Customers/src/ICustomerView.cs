using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Customers
{
    /// <summary>
    /// Defines <see cref="Customer"/> view contract.
    /// </summary>
    public interface ICustomerView
    {
        /// <summary>
        /// Gets or sets edit mode.
        /// </summary>
        EditMode EditMode { get; set; }

        /// <summary>
        /// Event is raised when user changes customer.
        /// </summary>
        event EventHandler<CustomerChangedEventArgs> CustomerChanged;

        /// <summary>
        /// Sets <see cref="Customer"/>.
        /// </summary>
        Customer Customer { set; }
    }
}
