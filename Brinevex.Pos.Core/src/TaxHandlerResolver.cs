/*
 * Resolves the tax handler once and caches it. It takes an ITaxHandler from the container's
 * ItemsLocator and falls back to DefaultTaxHandler when either lookup gives null.
 */
namespace Brinevex.Pos.Core
{
    using Brinevex.Modularity.Infrastructure;
    using Brinevex.Pos.Core.Handlers;

    public static class TaxHandlerResolver 
    {
        private static ITaxHandler handler;

        public static ITaxHandler GetInstance()
        {
            if (handler == null)
            {
                handler = BrinevexContainer.Resolve<ItemsLocator>()?.Get<ITaxHandler>() ?? new DefaultTaxHandler();
            }

            return handler;
        }
    }
}
