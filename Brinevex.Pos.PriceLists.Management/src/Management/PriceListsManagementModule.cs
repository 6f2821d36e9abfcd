/*
 * Registers the price list management module and keeps saved price list items in line with product
 * cost changes. Initialize subscribes to the cost price changed event through the shared event
 * aggregator. When that event fires, the handler resolves the price list service and reads one
 * configuration flag. Each stored item for the changed product then has either its markup or its
 * sale price recalculated, and is written back through the service.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Management;
using Brinevex.Pos.Management.Documents;
using Brinevex.Pos.PriceLists.Models;
using Brinevex.Pos.PriceLists.Services;
using System;
using System.Linq;

namespace Brinevex.Pos.PriceLists.Management
{
    [Module(Name = "Brinevex.Pos.PriceLists.Management")]
    [MinVersion(VersionConstants.MIN_VERSION)]
    [ModuleDependency("Brinevex.Pos.Management")]
    [ModuleDependency("Brinevex.Pos.Management.Documents")]
    [ModuleDependency("Brinevex.Pos.Management.Products")]
    [LocalizedAssemblyLocation(@"Modules\Brinevex.Pos.PriceLists\Lang")]
    public class PriceListsManagementModule : IModule
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<PriceListsManagementModule>();
        public void Initialize()
        {
            logger.Debug("Initializing Brinevex.Pos.PriceLists.Management module");

            // The subscription is made only here, so cost changes raised before the module is
            // initialized are not handled.
            Modularity.Infrastructure.Events.EventAggregator.Instance
                .GetEvent<CostPriceChangedEvent>()
                .Subscribe(OnCostPriceChanged);
        }

        internal void OnCostPriceChanged(CostPricePayload payload)
        {
            var service = BrinevexContainer.Resolve<IPriceListService>();

            // The choice comes from the documents configuration. When
            // UpdateSalePriceOnCostPriceChange is true, prices are recalculated; otherwise the
            // markup is recalculated and the price is left as it is.
            var priceChange = Configuration<Brinevex.Pos.Management.Documents.Config>.Instance.UpdateSalePriceOnCostPriceChange
                ? PriceChangeOption.UpdateSalePrice
                : PriceChangeOption.UpdateMarkup;

            // Items whose Id is null are skipped, so they are neither recalculated nor passed to
            // Update.
            foreach (var item in service.GetProductPrices(payload.Product.Id).Where(x => x.Id != null))
            {
                SetMarkupAndSalePrice(item, priceChange);

                service.Update(item);
            }
        }

        /// <summary>
        /// Changes exactly one of the item's two values, depending on the option. Both values are
        /// computed from the item's Product and its Cost, not from the item's own stored markup or
        /// price.
        /// </summary>
        private void SetMarkupAndSalePrice(PriceListItem item, PriceChangeOption changeOption)
        {
            if (changeOption == PriceChangeOption.UpdateMarkup)
            {
                item.Markup = item.Product.GetMarkupFromCostAndSalePrice(item.Product.Cost);
            }
            else
            {
                item.Price = item.Product.GetSalePriceBasedOnCostAndMarkup(item.Product.Cost);

                // The tax step runs only for tax-inclusive products that have at least one tax.
                // Otherwise the value from the product calculation is stored unchanged.
                if (item.Product.IsTaxInclusivePrice && item.Product.Taxes.Any())
                {
                    item.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(item.Price, item.Product.Taxes);
                }
            }
        }
    }
}
