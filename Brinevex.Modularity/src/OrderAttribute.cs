using System;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Specify order of pluggable in the catalog.
    /// </summary>
    /// <example>
    /// This sample shows how to use the <see cref="OrderAttribute"/> class.
    /// <code>
    /// [Order(99)]
    /// public class SomePlugin : Plugin {
    ///     
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OrderAttribute : Attribute
    {
        /// <summary>
        /// With no argument the order is int.MinValue, which is the same value Get uses for
        /// unmarked types. Such a type therefore ranks as if it had no attribute.
        /// </summary>
        public OrderAttribute()
        {
            this.Order = int.MinValue;
        }

        /// <summary>
        /// The catalog's item locator sorts by this value in descending order, so the highest Order
        /// wins in Get.
        /// </summary>
        public OrderAttribute(int order)
        {
            this.Order = order;
        }

        /// <summary>
        /// Gets order of the plugin in the catalog.
        /// </summary>
        /// <value>Order of the plugin in the catalog.</value>
        public int Order { get; }
    }
}
