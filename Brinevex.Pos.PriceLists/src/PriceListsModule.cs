using Brinevex.Modularity;

namespace Brinevex.Pos.PriceLists
{
    /// <summary>
    /// The module the price list data and management modules depend on; the data module registers
    /// the service.
    /// </summary>
    [Module(Name = "Brinevex.Pos.PriceLists")]
    public class PriceListsModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
