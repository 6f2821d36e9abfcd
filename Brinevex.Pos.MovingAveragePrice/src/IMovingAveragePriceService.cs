/*
 * Declares the contract for moving-average cost pricing: a settable enabled flag, a product's cost
 * before a stock date, and operations that walk purchase documents and write a price into
 * documents within a date range.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.MovingAveragePrice.Models;
using System;
using System.Collections.Generic;

namespace Brinevex.Pos.MovingAveragePrice
{
    public interface IMovingAveragePriceService
    {
        bool IsMovingAveragePriceEnabled { get; set; }

        decimal GetProductCostPriceBefore(DateTime stockDate, object productId);

        void UpdateProductAndDocumentFor(MovingAveragePricePayload payload);

        IEnumerable<object> GetPurchaseMetaDataFor(Product product, DateTime from);

        DateTime? GetNextPurchaseStockDate(Product product, DateTime currentStockDate);

        void UpdateCostPriceInDocuments(Product product, DateTime startDate, DateTime? endDate, decimal price);
    }
}
