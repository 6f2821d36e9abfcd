/*
 * Configuration bound to Config.xml through its attribute and generic base, holding two boolean
 * settings that are false until loaded.
 */
using Brinevex.Pos.Core;
using System.Configuration;
using System.Xml.Serialization;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Management.Documents
{
    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        public bool AutoUpdateCostPrice { get; set; }

        public bool UpdateSalePriceOnCostPriceChange { get; set; }
    }
}
