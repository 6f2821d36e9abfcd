/*
 * Builds the product group tree in two passes. ProductGroupsDictionaryExtractor reads group rows
 * into a ProductGroupsDictionary with a synthetic root. ProductGroupHierarchyExtractor then reads
 * product rows through a ProductExtractor and hangs each product under its group from that
 * dictionary, so the dictionary must be extracted first and passed in as args.
 */
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Storage.Local.Data.RowMappers
{
    public class ProductGroupHierarchyExtractor : IDataExtractor<ProductGroup, ProductGroupsDictionary>
    {
        private readonly ProductExtractor productExtractor;

        public ProductGroupHierarchyExtractor(ProductExtractor productExtractor)
        {
            this.productExtractor = productExtractor;
        }

        public IEnumerable<ProductGroup> Extract(IDataReader reader, ProductGroupsDictionary args)
        {
            foreach (var product in productExtractor.Extract(reader))
            {
                if (product.Group != null)
                {
                    // The group set by the product extractor is replaced with the shared instance
                    // from the dictionary, so the product and the tree point to the same group
                    // object.
                    var group = args[product.Group.Id];

                    product.Group = group;

                    group.Add(product);
                }
                else
                {
                    // Products with no group go directly under the root.
                    product.Group = args.Root;

                    args.Root.Add(product);
                }
            }

            // The root is the only element returned; the whole tree is reached through it.
            return new List<ProductGroup> { args.Root };
        }
    }

    public class ProductGroupsDictionaryExtractor : IDataExtractor<ProductGroupsDictionary>
    {
        public IEnumerable<ProductGroupsDictionary> Extract(IDataReader reader)
        {
            // The root has id 0L and is held as Root; this code does not add it as a dictionary
            // entry.
            var root = new ProductGroup
            {
                Id = 0L
            };
            
            var dictionary = new ProductGroupsDictionary
            {
                Root = root
            };

            ProductGroup current = null;

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                // A hit means the group was created earlier as a parent placeholder holding only
                // an id, so its fields are filled in now; otherwise a new group is made.
                if (dictionary.TryGetValue(id, out current))
                {
                    current.Name = reader.GetString(1);
                    current.Color = reader.GetNullableString(3);
                    current.Image = reader.IsDBNull(4) ? null : reader[4] as byte[];
                    current.Rank = reader.GetInt32(5);
                }
                else
                {
                    current = new ProductGroup
                    {
                        Id = id,
                        Name = reader.GetString(1),
                        Color = reader.GetNullableString(3),
                        Image = reader.IsDBNull(4) ? null : reader[4] as byte[],
                        Rank = reader.GetInt32(5)
                    };

                    dictionary.Add(id, current);
                }

                var parentId = reader.IsDBNull(2) ? null : reader.GetValue(2);

                if (parentId != null)
                {                    
                    // A parent not yet read gets a placeholder holding only its id, so rows can
                    // come in any order. E.g. row 5 with parent 9, then row 9 with no parent: 5
                    // goes under a placeholder 9, which row 9 later fills in and attaches to the
                    // root.
                    if (!dictionary.TryGetValue(parentId, out ProductGroup parent))
                    {
                        parent = new ProductGroup { Id = parentId };

                        dictionary.Add(parentId, parent);
                    }

                    current.Group = parent;

                    parent.Items.Add(current);
                }
                else
                {
                    // A null parent id attaches the group to the root.
                    current.Group = root;

                    root.Items.Add(current);
                }
            }

            return new List<ProductGroupsDictionary> { dictionary };
        }
    }
}
