/*
 * Sets up the loyalty module when the host initializes it: it subscribes a handler to integer
 * user-data queries and registers a PromotionService instance in the container. The handler serves
 * the "LastPromotionId" property by asking the container for an ILoyaltyService and returning its
 * last promotion id.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Loyalty.Services;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;

namespace Brinevex.Pos.Loyalty
{
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    [ModuleDependency("Brinevex.Pos.Management.Customers")]
    [Module(Name = "Brinevex.Pos.Loyalty")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Loyalty\Lang")]
    public class LoyaltyModule : LocalizedModule
    {
        /// <summary>
        /// One static logger, named after the declaring type, is shared by every instance of the
        /// module.
        /// </summary>
        private static ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.Loyalty module");

            // Answers only the "LastPromotionId" query; other property names are left unhandled
            // for other subscribers.
            EventAggregator.Instance.GetEvent<UserDataQueryEvent<int>>().Subscribe(OnUserDataQuery);

            // Registers the promotion service at startup, before the handler plugin first resolves
            // it.
            BrinevexContainer.Register<PromotionService>(new PromotionService());
        }

        private void OnUserDataQuery(UserDataQueryPayload<int> obj)
        {
            if (obj.PropertyName == "LastPromotionId")
            {
                obj.IsHandled = true;
                // ILoyaltyService is looked up again on every matching query rather than cached.
                obj.Data = BrinevexContainer.Resolve<ILoyaltyService>().GetLastPromotionId();
            }
        }
    }
}
