/*
 * Payload of ProductGroupChangedEvent: the group and the kind of edit it had.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public class ProductGroupChangedPayload
    {
        public ProductGroup ProductGroup { get; set; }

        public EditMode EditMode { get; set; }
    }
}
