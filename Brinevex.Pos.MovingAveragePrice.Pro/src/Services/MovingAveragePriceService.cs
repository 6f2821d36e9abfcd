/*
 * Implements IMovingAveragePriceService by forwarding each cost-price query and update to a
 * private MovingAveragePriceRepository, adding no logic of its own. The enabled flag is kept apart
 * from the repository, as the application property MovingAveragePrice.Enabled, read and written
 * through the resolved IApplicationService.
 */
using System;
using System.Collections.Generic;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.MovingAveragePrice.Models;
using Brinevex.Pos.MovingAveragePrice.Pro.Data;

namespace Brinevex.Pos.MovingAveragePrice.Pro.Services
{
    /// <summary>
    /// Module service.
    /// </summary>
    public class MovingAveragePriceService : IMovingAveragePriceService
    {
        /// <summary>
        /// Each service instance creates its own repository.
        /// </summary>
        private readonly MovingAveragePriceRepository repo = new MovingAveragePriceRepository();

        /// <summary>
        /// Gets or sets state.
        /// </summary>
        public bool IsMovingAveragePriceEnabled
        {
            get
            {
                // A missing property falls back to False, and any text bool.TryParse rejects
                // leaves isEnabled false, so the feature is off unless the stored value parses as
                // true.
                bool.TryParse(BrinevexContainer.Resolve<IApplicationService>().GetProperty("MovingAveragePrice.Enabled")?.Value ?? bool.FalseString, out var isEnabled);

                return isEnabled;
            }
            set
            {
                // Stores value.ToString(), True or False, which the getter parses back.
                BrinevexContainer.Resolve<IApplicationService>().AddProperty(new ApplicationProperty("MovingAveragePrice.Enabled", value.ToString()));
            }
        }

        public DateTime? GetNextPurchaseStockDate(Product product, DateTime currentStockDate)
        {
            return repo.GetNextPurchaseStockDate(product, currentStockDate);
        }

        public decimal GetProductCostPriceBefore(DateTime stockDate, object productId)
        {
            return repo.GetProductCostPriceBefore(stockDate, productId);
        }

        /// <summary>
        /// Returns the ids of DocumentTypeId 1 documents holding the product, dated on or after
        /// start, in stock date order.
        /// </summary>
        public IEnumerable<object> GetPurchaseMetaDataFor(Product product, DateTime start)
        {
            return repo.GetPurchaseDocumentIdsFor(product, start);
        }

        public void UpdateProductAndDocumentFor(MovingAveragePricePayload payload)
        {
            repo.UpdateProductAndDocumentCostPrice(payload);
        }

        public void UpdateCostPriceInDocuments(Product product, DateTime startDate, DateTime? endDate, decimal price)
        {
            repo.UpdateCostPriceInDocuments(product, startDate, endDate, price);
        }
    }
}
