/*
 * Event arguments holding a sequence of products, stored as passed with no copy or null check and
 * read-only afterwards.
 */
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.Management.Documents.Events
{
    public class ChangeCostPriceEvent : EventArgs
    {
        public ChangeCostPriceEvent(IEnumerable<Product> products)
        {
            Products = products;
        }

        public IEnumerable<Product> Products { get; }
    }
}
