/*
 * Module entry point that, when Initialize is called, builds an ExpirationDateService on top of
 * the SQL-backed ExpirationDateRepository and registers it in BrinevexContainer as the
 * IExpirationDateService implementation. Its attributes declare the modules it depends on and take
 * the minimum version from VersionConstants.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.ExpirationDate.Services;
using Brinevex.Pos.ExpirationDate.Services.Impl;
using Brinevex.Pos.Core;
using Brinevex.Pos.ExpirationDate.Pro.Data;

namespace Brinevex.Pos.ExpirationDate.Pro
{
    [Module(Name = "Brinevex.Pos.ExpirationDate.Pro")]
    [ModuleDependency("Brinevex.Pos.ExpirationDate")]
    [ModuleDependency("Brinevex.Networking")]
    [MinVersion(VersionConstants.MIN_VERSION)]
    public class ExpirationDateDataModule : IModule
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<ExpirationDateDataModule>();

        public void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.ExpirationDate.Lite module");

            BrinevexContainer.Register<IExpirationDateService>(new ExpirationDateService(new ExpirationDateRepository()));
        }
    }
}
