/*
 * Serves IMovingAveragePriceService by passing each data call straight to one
 * MovingAveragePriceRepository, which either constructor creates. The on/off switch is stored
 * outside the repository, as the "MovingAveragePrice.Enabled" application property.
 */
using System;
using System.Collections.Generic;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.MovingAveragePrice.Lite.Data;
using Brinevex.Pos.MovingAveragePrice.Models;
using Brinevex.Storage.Local.Services;

namespace Brinevex.Pos.MovingAveragePrice.Lite.Services
{
    public class MovingAveragePriceService : LocalService, IMovingAveragePriceService
    {
        private readonly MovingAveragePriceRepository repo;

        public MovingAveragePriceService()
        {
            repo = InitializeRepository<MovingAveragePriceRepository>();
        }

        /// <summary>
        /// Same as the default constructor but based on the given data file; the repository comes
        /// from InitializeRepository in both cases.
        /// </summary>
        public MovingAveragePriceService(string dataFile) : base(dataFile)
        {
            repo = InitializeRepository<MovingAveragePriceRepository>();
        }

        public bool IsMovingAveragePriceEnabled
        {
            get
            {
                // A missing property falls back to "False", and any text that bool.TryParse can't
                // read leaves value false, so the feature counts as off unless the stored text
                // parses as true.
                var result = bool.TryParse(BrinevexContainer.Resolve<IApplicationService>().GetProperty("MovingAveragePrice.Enabled")?.Value ?? bool.FalseString, out bool value);

                return value;
            }
            set
            {
                // value.ToString() writes "True" or "False", which the getter's bool.TryParse
                // reads back.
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
        /// The returned objects are the document ids from the repository's query, oldest stock date
        /// first.
        /// </summary>
        public IEnumerable<object> GetPurchaseMetaDataFor(Product product, DateTime from)
        {
            return repo.GetPurchaseDocumentIdsFor(product, from);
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
