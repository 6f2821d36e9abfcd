/*
 * Payload of ProductChangedEvent: the product and the kind of edit it had.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public class ProductChangedPayload
    {
        public Product Product { get; set; }

        public EditMode EditMode { get; set; }
    }
}
