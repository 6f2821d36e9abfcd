/*
 * Product groups keyed by arbitrary objects, plus a separately held root group.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Networking
{
    public class ProductGroupsDictionary : Dictionary<object, ProductGroup>
    {
        public ProductGroup Root { get; set; }
    }
}
