/*
 * Rounds decimal prices using the first money-rounding plugin, which is resolved from the
 * container once when the class is first used, or ToValidPrice when no plugin exists.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Common
{
    public static class DecimalHelper
    {
        private static List<IMoneyRoundPlugin> plugins;

        static DecimalHelper()
        {
            // Runs once per process, so plugins registered after first use are never seen.
            plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IMoneyRoundPlugin>().ToList();
        }

        public static decimal Round(this decimal value)
        {
            if (!plugins.Any())
                return value.ToValidPrice();

            // Any further plugins are ignored.
            return plugins.First().ToRoundPrice(value);
        }
    }
}
