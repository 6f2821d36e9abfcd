// Stand-in for the cloud account service's settings: where updates are found on this machine.
using Brinevex.Pos.Core;

namespace Brinevex.Api
{
    [Configuration("Brinevex.Api.xml")]
    public class ApiSettings : Configuration<ApiSettings>
    {
        /// <summary>
        /// A folder of this machine holding update installers named "&lt;version&gt;.exe"; none
        /// set means no update is offered.
        /// </summary>
        public string UpdateSource { get; set; }
    }
}
