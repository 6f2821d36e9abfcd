using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Brinevex.Modularity.Infrastructure
{
    /// <summary>
    /// Locates items that are loaded from <see cref="IModuleCatalog"/>. Once located, items will be instantiated and returned.
    /// </summary>
    public class ItemsLocator
    {
        private IModuleManager moduleManager;

        public ItemsLocator(IModuleManager moduleManager)
        {
            this.moduleManager = moduleManager;
        }

        private IEnumerable<CatalogItem> ItemsOf<T>()
        {
            // t.Type is T checks the System.Type object itself, not instances. The
            // IsAssignableFrom check is the one that does the real filtering.
            return this.moduleManager.Catalog.Items.Where(t => !t.Type.IsAbstract && !t.Type.IsInterface && (t.Type is T || typeof(T).IsAssignableFrom(t.Type)));
        }

        public IEnumerable<T> GetItems<T>(string region)
        {
            var items = this.moduleManager.Catalog.Items.Where(item =>
                (item.State == ModuleState.Ready || item.State == ModuleState.Initialized) &&
                typeof(T).IsAssignableFrom(item.Type) && !item.Type.IsAbstract && !item.Type.IsInterface && item.Type.GetCustomAttributes(true).Any(attribute => attribute is RegionAttribute && ((RegionAttribute)attribute).Name.Equals(region)));

            foreach (var item in items)
            {
                // Items in the Initialized state are returned only if they are OnDemand.
                if (item.InitializationType == InitializationType.OnDemand || item.State == ModuleState.Ready)
                {
                    yield return this.moduleManager.CreateInstance<T>(item);
                }
            }
        }

        public IEnumerable<T> GetItems<T>()
        {
            var items = ItemsOf<T>();

            foreach (var item in items)
            {
                yield return this.moduleManager.CreateInstance<T>(item);
            }
        }

        public IEnumerable<T> GetItems<T>(Expression<System.Func<CatalogItem, bool>> predicate)
        {
            // The predicate runs over every catalog item, including abstract ones, and does not
            // filter on state.
            var items = this.moduleManager.Catalog.Items.AsQueryable().Where(predicate);

            foreach (var item in items)
            {
                yield return this.moduleManager.CreateInstance<T>(item);
            }
        }

        /// <summary>
        /// Gets the item. Only one item with specified type will be returned. If more than
        /// one item is found (types are equal), last registered one will be returned - if <see cref="OrderAttribute"/> exists,
        /// it will be used to specify items order.
        /// </summary>
        /// <typeparam name="T">Item type</typeparam>
        /// <returns>Item instance or default value</returns>
        public T Get<T>()
        {
            // The sort is stable, so among items of equal order the catalog's insertion order
            // decides. Order is read with inherit set to false.
            var item = ItemsOf<T>()
                .OrderBy(t => t.Type.GetCustomAttributes<OrderAttribute>()
                    .FirstOrDefault()?.Order ?? int.MinValue).LastOrDefault();

            if (item != null)
            {
                return this.moduleManager.CreateInstance<T>(item);
            }
            else
            {
                return default(T);
            }
        }
    }
}
