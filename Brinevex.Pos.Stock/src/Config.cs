/*
 * Holds the stock-control on/off switch, bound by its attribute to Config.xml.
 */
using Brinevex.Pos.Core;

namespace Brinevex.Pos.Stock
{
    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        public bool IsStockControlEnabled { get; set; }
    }
}
