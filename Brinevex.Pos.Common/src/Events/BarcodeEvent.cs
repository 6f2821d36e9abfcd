using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common.Events
{
    /// <summary>
    /// Posted when barcode is read. If not handled, <see cref="ProductList"/> will search for product with the same barcode.
    /// Use OrderStore to add order item.
    /// </summary>
    public class BarcodeEvent : CompositeEvent<BarcodePayload>
    {
    }

    /// <summary>
    /// Handlers set IsHandled when they consume the code; unhandled scans fall through to the
    /// product search.
    /// </summary>
    public class BarcodePayload
    {
        public BarcodePayload(string code, decimal quantity)
        {
            Code = code;
            Quantity = quantity;
        }

        public string Code { get; set; }
        public bool IsHandled { get; set; }
        /// <summary>
        /// Filled by a handler that resolves the code.
        /// </summary>
        public Product Product { get; set; }
        public decimal Quantity { get; set; }
    }
}
