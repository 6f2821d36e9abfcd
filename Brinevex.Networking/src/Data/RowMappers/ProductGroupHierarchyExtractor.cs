using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents product group extractor used to extract product hierarchy from flat collection.
    /// </summary>
    public class ProductGroupHierarchyExtractor : IDataExtractor<ProductGroup, ProductGroupsDictionary>
    {
        #region Methods

        /// <summary>
        /// Extracts hierarchy of product groups from flat (plural) collection of data.
        /// </summary>
        /// <param name="reader">Reader</param>
        /// <param name="args">Product groups created by ProductGroupsDictionaryExtractor</param>
        public IEnumerable<ProductGroup> Extract(IDataReader reader, ProductGroupsDictionary args)
        {
            // Each product is attached to its group as soon as it is built. The indexer requires
            // every product group id to exist in args; an unknown id fails the lookup.
            ProductExtractor.Extract(reader, (product) => 
            {
                if (product.Group != null)
                {
                    var group = args[product.Group.Id];

                    product.Group = group;

                    group.Add(product);
                }
                else
                {
                    // Products with no group go under the root.
                    product.Group = args.Root;

                    args.Root.Add(product);
                }
            });
             
            // Only the root is returned; the whole tree hangs below it.
            return new[] { args.Root };
        }

        #endregion
    }
}
