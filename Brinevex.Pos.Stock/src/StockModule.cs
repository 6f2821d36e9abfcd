/*
 * Declares the stock module, its dependency on the product management module and the location of
 * its translations. On initialization it subscribes to user-data queries, so other code can ask
 * whether stock control is enabled. The handler answers only the property name
 * IsStockControlEnabled: it marks the payload handled and fills it from the current configuration.
 * Queries for any other name are left untouched.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using System;
using System.Reflection;

namespace Brinevex.Pos.Stock
{
    [Module(Name = MODULE_NAME)]
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.Stock\Lang")]
    public class StockModule : LocalizedModule
    {
        private const string MODULE_NAME = "Brinevex.Pos.Stock";

        private static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Initialize()
        {
            logger.Debug("Initializing " + MODULE_NAME + " module");

            // Add handler for custom events
            EventAggregator.Instance.GetEvent<UserDataQueryEvent<bool>>().Subscribe(OnPropertyEnabledQuery);
        }

        void OnPropertyEnabledQuery(UserDataQueryPayload<bool> obj)
        {
            // An exact, case-sensitive match against the name the caller asks for.
            if (obj.PropertyName == "IsStockControlEnabled")
            {
                obj.IsHandled = true;
                obj.Data = Configuration<Config>.Instance.IsStockControlEnabled;
            }
        }
    }
}
