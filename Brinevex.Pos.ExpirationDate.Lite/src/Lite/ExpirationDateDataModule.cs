/*
 * Plugs the SQLite-backed expiration-date storage into the application. On initialization it
 * registers a service built on an ExpirationDateRepository, obtained from
 * SQLiteRepositoryInitializer, as IExpirationDateService in the shared container.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.ExpirationDate.Lite.Data;
using Brinevex.Pos.ExpirationDate.Services.Impl;
using Brinevex.Pos.ExpirationDate.Services;
using Brinevex.Storage.Local;

namespace Brinevex.Pos.ExpirationDate.Lite
{
    [Module(Name = "Brinevex.Pos.ExpirationDate.Lite")]
    [ModuleDependency("Brinevex.Pos.ExpirationDate")]
    [ModuleDependency("Brinevex.Storage.Local")]
    [MinVersion(VersionConstants.MIN_VERSION)]
    public class ExpirationDateDataModule : IModule, IPluggable
    {
        static readonly ILogger logger = LoggerFactory.GetLogger<ExpirationDateDataModule>();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.ExpirationDate.Lite module");

            // Each call to Initialize creates and registers a new service and repository pair.
            BrinevexContainer.Register<IExpirationDateService>(new ExpirationDateService(SQLiteRepositoryInitializer.Init<ExpirationDateRepository>()));
        }
    }
}
