/*
 * Composite event whose subscribers receive a printer command as a string.
 */
using Brinevex.Modularity.Infrastructure.Events;

namespace Brinevex.Pos.Print
{
    public class TestPrinterCommandEvent : CompositeEvent<string>
    {
    }
}
