/*
 * Configuration tied to Config.xml that holds only the navigation-collapsed flag.
 */
namespace Brinevex.Pos.Management
{
    [Pos.Core.Configuration("Config.xml")]
    public class Config : Pos.Core.Configuration<Config>
    {
        public bool IsNavigationCollapsed { get; set; }
    }
}
