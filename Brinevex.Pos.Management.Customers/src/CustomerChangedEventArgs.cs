/*
 * Carries the outcome of a customer edit: the edit mode, the customer, and whether it was
 * canceled.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Management.Customers
{
    public class CustomerChangedEventArgs : EventArgs
    {
        public EditMode Mode { get; set; }

        public Customer Customer { get; set; }

        public bool IsCanceled { get; set; }
    }
}
