using Brinevex.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Defines a class that sorts dependencies in specific order.
    /// </summary>
    /// <example>
    /// This sample shows how to call the <see cref="DependencySorter"/> class.
    /// <code>
    /// using (var sorter = new DependencySorter(catalog.Items)) {
    ///     foreach(var item in sorter.Sort()) {
    ///
    ///     }
    /// }
    /// </code>
    /// </example>
    internal class DependencySorter : IDisposable
    {
        #region Fields
        /// <summary>
        /// Each item maps to the set of items it still depends on. The values are always null, so
        /// each inner dictionary serves only as a set.
        /// </summary>
        private readonly Dictionary<CatalogItem, Dictionary<CatalogItem, object>> matrix = new Dictionary<CatalogItem, Dictionary<CatalogItem, object>>();
        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencySorter"/> class.
        /// </summary>
        /// <param name="items">Items to sort.</param>
        public DependencySorter(IEnumerable<CatalogItem> items)
        {
            foreach (CatalogItem item in items)
            {
                // Add throws if the same CatalogItem instance appears twice in the input.
                this.matrix.Add(item, new Dictionary<CatalogItem, object>());

                // Dependencies are resolved by name within the given items only, ignoring
                // case. Names that are not found are ignored, so a missing
                // dependency never blocks sorting.
                var dependencies = items.Where(x => item.Dependencies.Contains(x.Name, StringComparer.OrdinalIgnoreCase));

                this.SetDependencies(item, dependencies.ToArray());
            }
        }

        /// <summary>
        /// Set dependency for specific port.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="dependsOnObjects">Array of dependencies.</param>
        private void SetDependencies(CatalogItem item, params CatalogItem[] dependsOnObjects)
        {
            var values = this.matrix[item];
            values.Clear();

            foreach (CatalogItem dependsOnObject in dependsOnObjects)
            {
                values.Add(dependsOnObject, null);
            }
        }

        /// <summary>
        /// Retrieves first independent object.
        /// </summary>
        /// <param name="result">Object with zero dependencies.</param>
        /// <returns><c>true</c> if object found, <c>false</c> otherwise</returns>
        private bool GetIndependentObject(out CatalogItem result)
        {
            // Dictionary enumeration order is not defined, so the order among independent items is
            // arbitrary.
            foreach (KeyValuePair<CatalogItem, Dictionary<CatalogItem, object>> variable in this.matrix)
            {
                if (variable.Value.Count > 0)
                {
                    continue;
                }

                result = variable.Key;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Delete specified object from the matrix.
        /// </summary>
        /// <param name="obj">Object to be removed.</param>
        private void DeleteObject(CatalogItem obj)
        {
            this.matrix.Remove(obj);
            foreach (KeyValuePair<CatalogItem, Dictionary<CatalogItem, object>> dependency in this.matrix)
            {
                dependency.Value.Remove(obj);
            }
        }

        /// <summary>
        /// Retrieves object that have no dependencies in a specific order.
        /// </summary>
        /// <returns>Assembly</returns>
        public IEnumerable<CatalogItem> Sort()
        {
            // This is a topological sort. An item is yielded only after all of its dependencies
            // have been yielded. For example, with A→B and B→C, the output is C, B, A.
            while (this.matrix.Count > 0)
            {
                CatalogItem independentObject;

                // If items remain but every one still has a dependency, they form a cycle.
                if (!this.GetIndependentObject(out independentObject))
                {
                    throw new CircularReferenceException();
                }

                yield return independentObject;

                // Removal happens after the yield, so it runs only when the caller asks for the
                // next element. Stopping enumeration early leaves the matrix partly consumed.
                this.DeleteObject(independentObject);

                independentObject = null;
            }
        }

        public void Dispose()
        {
            matrix.Clear();

            GC.SuppressFinalize(this);
        }
    }
}
