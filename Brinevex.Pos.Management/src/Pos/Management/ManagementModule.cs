/*
 * Registers the management module by name, points its localized resources at the Lang folder, and
 * only logs when initialized.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using System.Reflection;

namespace Brinevex.Pos.Management
{
    [Module(Name = "Brinevex.Pos.Management")]
    [Pos.Core.LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Management\Lang")]
    public class ManagementModule : Pos.Core.LocalizedModule
    {
        /// <summary>
        /// The logger is keyed by this class's type, which is found through reflection.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.Management module");
        }
    }
}
