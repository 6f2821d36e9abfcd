/*
 * Maps keys of any type to product groups and carries a settable root group.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Storage.Local
{
    public class ProductGroupsDictionary : Dictionary<object, ProductGroup>
    {
        public ProductGroup Root { get; set; }
    }
}
