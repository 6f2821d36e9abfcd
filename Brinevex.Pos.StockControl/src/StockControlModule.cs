using Brinevex.Modularity;

namespace Brinevex.Pos.StockControl
{
    /// <summary>
    /// The module the stock control data modules depend on; the data module registers the
    /// services.
    /// </summary>
    [Module(Name = "Brinevex.Pos.StockControl")]
    public class StockControlModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
