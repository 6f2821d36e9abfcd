/*
 * Checks that DecimalHelper.Round goes through the money-round plugins found by a module catalog
 * registered in BrinevexContainer. Cash rounding is added before whole rounding, and every
 * expected amount is the cash one.
 */
using System;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Xunit;

namespace Brinevex.Tests.Common
{
    public class CashRounding : IMoneyRoundPlugin
    {
        public void Initialize()
        {
        }

        public decimal ToRoundPrice(decimal value)
        {
            // Rounds to the nearest 0.05 by way of twentieths: 1.23 gives 24.6, then 25, then
            // 1.25; -3.03 gives -60.6, then -61, then -3.05.
            return Math.Round(value * 20, MidpointRounding.AwayFromZero) / 20;
        }
    }

    public class WholeRounding : IMoneyRoundPlugin
    {
        public void Initialize()
        {
        }

        public decimal ToRoundPrice(decimal value)
        {
            // Midpoints go to the even whole number; this plugin would give 1, 1 and -3 for the
            // three amounts in the test.
            return Math.Round(value);
        }
    }

    public class DecimalHelperTests
    {
        private class TestCatalog : ModuleCatalog
        {
            public override void Initialize()
            {
            }
        }

        [Fact]
        public void AmountsAreRoundedByTheFirstMoneyRoundPlugin()
        {
            var catalog = new TestCatalog();
            catalog.Add(new CatalogItem("Rounding.Cash", typeof(CashRounding)));
            catalog.Add(new CatalogItem("Rounding.Whole", typeof(WholeRounding)));
            BrinevexContainer.Register(new ItemsLocator(new ModuleManager(catalog)));

            Assert.Equal(1.25m, DecimalHelper.Round(1.23m));
            Assert.Equal(1.20m, DecimalHelper.Round(1.22m));
            Assert.Equal(-3.05m, DecimalHelper.Round(-3.03m));
        }
    }
}
