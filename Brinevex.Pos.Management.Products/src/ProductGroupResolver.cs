/*
 * Maps product group paths such as Parent/Child to groups, and group ids to paths, using the group
 * tree loaded once from ProductFacade at construction. Path lookups ignore case because every key
 * is upper-cased, while paths returned by id keep their original case. The string overload of
 * GetByPath only reads, whereas the out overload also creates and links any groups missing along
 * the path.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System.Linq;

using System.Collections.Generic;
using Brinevex.Pos.Facade;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.Management.Products
{
    public class ProductGroupResolver
    {
        /// <summary>
        /// Upper-cased full path to group; when two groups share a path, the one loaded first keeps
        /// the entry.
        /// </summary>
        private Dictionary<string, ProductGroup> pathToGroupDictionary;
        /// <summary>
        /// Group id to its original-case path, filled parent first so that a child can extend its
        /// parent's stored path, e.g. Drinks then Soft gives Drinks/Soft.
        /// </summary>
        private Dictionary<object, string> idToPathDictionary;
        private IEnumerable<ProductGroup> flatGroups;
        private List<ProductGroup> Groups;

        public ProductGroupResolver()
        {
            LoadGroups();
        }

        private void LoadGroups()
        {
            Groups = Singleton<ProductFacade>.Instance.GetProductGroups().ToList();

            pathToGroupDictionary = new Dictionary<string, ProductGroup>();
            idToPathDictionary = new Dictionary<object, string>();

            flatGroups = Groups.Flatten(x => x.Items.Cast<ProductGroup>());

            // Create dictionary for quick access
            foreach (ProductGroup group in Groups)
            {
                if (!Exists(group.Name))
                    pathToGroupDictionary.Add(group.Name.ToUpper(), group);

                idToPathDictionary.Add(group.Id, group.Name);

                foreach (ProductGroup subGroup in group.Items.Cast<ProductGroup>())
                {
                    subGroup.Group = group;

                    AddToDictionary(subGroup, group);
                }
            }
        }

        private void AddToDictionary(ProductGroup group, ProductGroup parent)
        {
            var path = idToPathDictionary[parent.Id] + "/" + group.Name;

            if (!Exists(path))
                                pathToGroupDictionary.Add(path.ToUpper(), group);

            // A child group without an id still gets a path entry, but GetPathById cannot find it.
            if (group.Id != null)
                idToPathDictionary.Add(group.Id, path);

            group.Group = parent;

            foreach (ProductGroup subGroup in group.Items.Cast<ProductGroup>())
            {
                AddToDictionary(subGroup, group);
            }
        }

        private bool Exists(string path)
        {
            return pathToGroupDictionary.ContainsKey(path.ToUpper());
        }

        private ProductGroup GetOrCreate(string path)
        {
            ProductGroup group = null;

            // A missing path makes a new group named after its last segment; for Drinks/Soft/Cola,
            // Drinks/Soft is then resolved the same way. New groups get only the Group link, with
            // no id and no entry in the parent's Items.
            if (!pathToGroupDictionary.TryGetValue(path.ToUpper(), out group))
            {
                group = new ProductGroup();
                group.Name = path.Split('/').Last();

                pathToGroupDictionary.Add(path.ToUpper(), group);

                if (path.Contains('/'))
                {
                    group.Group = GetOrCreate(path.Substring(0, path.LastIndexOf('/')));
                }
            }

            return group;
        }

        public string GetPathById(object id)
        {
            string path = null;

            if (id != null)
            {
                idToPathDictionary.TryGetValue(id, out path);
            }

            return path;
        }

        public ProductGroup GetByPath(string path)
        {
            if (!pathToGroupDictionary.ContainsKey(path.ToUpper()))
                return null;

            return pathToGroupDictionary[path.ToUpper()];
        }

        /// <summary>
        /// Always yields a group, creating it if needed, and returns whether the path existed
        /// beforehand.
        /// </summary>
        public bool GetByPath(string path, out ProductGroup group)
        {
            var exists = Exists(path);
            group = GetOrCreate(path);

            return exists;
        }
    }
}
