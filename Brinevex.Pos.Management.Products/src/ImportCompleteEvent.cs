/*
 * A composite event that carries a single bool payload and declares no members of its own.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Management.Products
{
    public class ImportCompleteEvent : CompositeEvent<bool>
    {
    }
}
