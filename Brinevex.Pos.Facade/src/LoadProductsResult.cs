using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Facade
{
    /// <summary>
    /// The outcome of loading the catalogue: the products that a post-processor refused.
    /// </summary>
    public class LoadProductsResult
    {
        public List<ProductLoadError> FailedItems { get; } = new List<ProductLoadError>();

        public bool Success => !FailedItems.Any();
    }
}
