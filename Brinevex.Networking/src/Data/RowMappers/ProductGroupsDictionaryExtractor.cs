/*
 * Reads product group rows in any order and links them into a tree under a synthetic root with Id
 * 0, returning the whole ProductGroupsDictionary as a single item. Groups are kept by id, so a
 * child met before its parent gets a placeholder parent. That placeholder is filled in when the
 * parent's own row arrives.
 */
using Brinevex.Data;
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;
using System.Data;

namespace Brinevex.Networking.Data.RowMappers
{
    /// <summary>
    /// Represents product group dictionary extractor.
    /// </summary>
    public class ProductGroupsDictionaryExtractor : IDataExtractor<ProductGroupsDictionary>
    {
        #region Extractor methods

        /// <summary>
        /// Extracts product group dictionary
        /// </summary>
        /// <param name="reader">Reader</param>
        public IEnumerable<ProductGroupsDictionary> Extract(IDataReader reader)
        {
            var root = new ProductGroup { Id = 0 };

            var groups = new ProductGroupsDictionary
            {
                Root = root
            };

            while (reader.Read())
            {
                var id = reader.GetValue(0);

                ProductGroup current;

                // A hit here is a placeholder made earlier for a child. Updating it in place keeps
                // the child's link pointing at the same object.
                if (groups.TryGetValue(id, out current))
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

                    groups.Add(id, current);
                }

                var parentId = reader.IsDBNull(2) ? null : reader.GetValue(2);

                if(parentId != null)
                {
                    ProductGroup parent;

                    // Example: rows (5, parent 9) then (9, no parent) create group 5 and a stub 9,
                    // and attach 5 under the stub. The second row then fills in 9 and attaches it
                    // to the root. A stub whose own row never comes keeps only its Id and is
                    // attached to no parent.
                    if (!groups.TryGetValue(parentId, out parent))
                    {
                        parent = new ProductGroup
                        {
                            Id = parentId
                        };

                        groups.Add(parentId, parent);
                    }

                    current.Group = parent;

                    parent.Items.Add(current);
                }
                else
                {
                    current.Group = root;

                    root.Items.Add(current);
                }
            }

            return new[] { groups };
        }

        #endregion
    }
}
