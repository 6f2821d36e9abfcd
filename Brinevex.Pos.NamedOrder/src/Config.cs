using Brinevex.Pos.Core;

namespace Brinevex.Pos.NamedOrder
{
    /// <summary>
    /// The named order settings; the settings page edits all but ShowOrderNameButton.
    /// </summary>
    [Configuration("Config.xml")]
    public class Config : Configuration<Config>
    {
        public bool IsEnabled { get; set; }
        public bool IsRequired { get; set; }
        public bool RequestOrderNameAutomatically { get; set; }
        public bool ShowOrderNameButton { get; set; } = true;
    }
}
