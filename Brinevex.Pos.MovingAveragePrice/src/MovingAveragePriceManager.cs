/*
 * Recomputes a moving-average cost price for the goods on a saved document. Process merges the
 * document's non-service lines per product into payloads. UpdateCostPriceFor blends the stock on
 * hand, valued at the earlier cost, with the new quantity at its net price. SetMarkupAndSalePrice
 * then adjusts either the markup or the sale price. The service saves the product and document,
 * and a cost-price-changed event is published. Both services are resolved from the container on
 * first use and cached in fields.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.MovingAveragePrice.Models;
using Brinevex.Pos.Management;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.MovingAveragePrice
{
    public class MovingAveragePriceManager
    {
        private IMovingAveragePriceService _service;
        private IStockService _stockService;
        /// <summary>
        /// Resolved on first access and then reused; it is internal so that the module can read
        /// IsMovingAveragePriceEnabled through the same instance.
        /// </summary>
        internal IMovingAveragePriceService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = BrinevexContainer.Resolve<IMovingAveragePriceService>();
                }
                return _service;
            }
        }

        private IStockService StockService
        {
            get
            {
                if (_stockService == null)
                {
                    _stockService = BrinevexContainer.Resolve<IStockService>();
                }

                return _stockService;
            }
        }

        /// <summary>
        /// Turns the service's purchase metadata for the product, from the given date onward, into
        /// a list of untyped objects.
        /// </summary>
        public List<object> GetPurchaseIdsFor(Product product, DateTime from) =>
            Service.GetPurchaseMetaDataFor(product, from).ToList();

        internal MovingAveragetPriceChangeResult Process(MovingAveragePriceChangeRequest request)
        {
            // In the grouping below, a product whose line quantities sum to zero would divide by
            // zero, so it falls back to the plain average of its net prices.
            MovingAveragetPriceChangeResult result = new MovingAveragetPriceChangeResult();

            // Lines for the same product are merged: quantities add up and the net price is
            // weighted by quantity. Lines at 10 x 2 and 14 x 6 give quantity 8 at price 13.
            var items = request.Document.Items
              .Where(item => !item.Product.IsService)
              .GroupBy(item => item.Product.Id)
              .Select(g => new MovingAveragePricePayload
              {
                  Document = request.Document,
                  Quantity = g.Sum(x => x.Quantity),
                  Price = g.Sum(x => x.Quantity) != 0
                      ? g.Sum(x => x.Quantity * GetNetPriceAfterDiscounts(request.Document, x)) / g.Sum(x => x.Quantity)
                      : g.Average(x => GetNetPriceAfterDiscounts(request.Document, x)),
                  Product = g.First().Product,
                  PriceChangeOption = request.PriceChangeOption
              });

            int numberOfProductsWithChangedSalePrice = 0;

            // ToList runs the lazy grouping query once, so each product is priced and saved a
            // single time.
            items.ToList().ForEach(item =>
            {
                // A null request product means every product on the document is processed;
                // otherwise only lines matching that product's Id are processed.
                if (request.Product == null || item.Product.Id.Equals(request.Product.Id))
                {
                    UpdateCostPriceFor(item, out bool isSalePriceChanged);

                    if (isSalePriceChanged)
                    {
                        numberOfProductsWithChangedSalePrice++;
                    }

                    // Rewrites the cost price in documents from this document's stock date up to
                    // the product's next purchase stock date, which may be null.
                    if (request.UpdateCostPriceInDocuments)
                    {
                        DateTime? nextPurchaseStockDate = Service.GetNextPurchaseStockDate(item.Product, item.Document.StockDate);
                        Service.UpdateCostPriceInDocuments(item.Product, item.Document.StockDate, nextPurchaseStockDate, item.CostPrice);
                    }
                }
                
            });

            // A single message is added however many products had their sale price changed.
            if (numberOfProductsWithChangedSalePrice > 0)
            {
                result.AddMessage(new MessageDescriptor(
                    Brinevex.Common.Text.TranslationService.GetTranslation("MovingAveragePrice.SalePriceChanged.Message"),
                    Brinevex.Common.Text.TranslationService.GetTranslation("MovingAveragePrice.SalePriceChanged")));
            }

            return result;
        }

        /// <summary>
        /// Example: 10 in stock at an earlier cost of 5 plus 10 bought at 7 gives (50 + 70) / 20 =
        /// 6.
        /// </summary>
        private void UpdateCostPriceFor(MovingAveragePricePayload item, out bool isSalePriceChanged)
        {
            // Fetch stock quantity
            decimal stockQuantity = this.StockService?.GetStockQuantity(item.Product.Id, item.Document.Warehouse?.Id, item.Document.StockDate) ?? 0;
            // Negative stock counts as zero, so it lowers neither the quantity nor the blended
            // cost.
            decimal stockQuantityPossitive = stockQuantity > 0 ? stockQuantity : 0;

            decimal currentQuantity = item.Quantity + stockQuantityPossitive;
            // The earlier cost is taken from before this document's stock date, so the new
            // purchase does not count toward it.
            decimal currentCost = Service.GetProductCostPriceBefore(item.Document.StockDate, item.Product.Id) * stockQuantityPossitive +
                (item.Quantity * item.Price);

            isSalePriceChanged = false;

            // When cost or quantity is not positive, nothing is saved or published and
            // isSalePriceChanged stays false.
            if (currentCost > 0 && currentQuantity > 0)
            {
                item.CostPrice = (currentCost / currentQuantity);

                if (item.CostPrice > 0)
                {
                    // Markup or sale price is set before saving, so the stored product carries the
                    // new values.
                    SetMarkupAndSalePrice(item, out isSalePriceChanged);

                    Service.UpdateProductAndDocumentFor(item);

                    EventAggregator.Instance.GetEvent<Core.CostPriceChangedEvent>().Publish(new Core.CostPricePayload(item.Product));
                }
            }
        }

        /// <summary>
        /// SalePriceStaysTheSame keeps the price and derives the markup from the new cost. Any
        /// other option keeps the markup and derives a new sale price, adding tax when the
        /// product's price includes tax and it has taxes.
        /// </summary>
        private void SetMarkupAndSalePrice(MovingAveragePricePayload payload, out bool isSalePriceChanged)
        {
            if (payload.PriceChangeOption == MovingAveragePriceChangeOption.SalePriceStaysTheSame)
            {
                payload.Product.Markup = payload.Product.GetMarkupFromCostAndSalePrice(payload.CostPrice);
                isSalePriceChanged = false;
            }
            else
            {
                var previousPriceValue = payload.Product.Price;

                payload.Product.Price = payload.Product.GetSalePriceBasedOnCostAndMarkup(payload.CostPrice);

                if (payload.Product.IsTaxInclusivePrice && payload.Product.Taxes.Any()) // Calculate price with tax
                {
                    payload.Product.Price = TaxHandlerResolver.GetInstance().GetPriceAfterTax(payload.Product.Price, payload.Product.Taxes);
                }

                // The comparison uses the final price, after tax was added, against the price held
                // before recalculation.
                isSalePriceChanged = previousPriceValue != payload.Product.Price;
            }
        }

        /// <summary>
        /// Spreads a document-level discount over one unit and strips tax, but only when the item
        /// has taxes, a positive quantity and the document discount is set. The quantity check
        /// guards the division. Otherwise the item's pre-tax discounted price is used.
        /// </summary>
        private decimal GetNetPriceAfterDiscounts(Document document, DocumentItem item)
        {
            if (item.Taxes.Any() && item.Quantity > 0 && document.Discount.IsSet())
            {
                // Get item price after document discount for single item and subtract taxes.
                var cartDiscountTotalPerItem = TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(document, document.Items, item) / item.Quantity;

                return (cartDiscountTotalPerItem - TaxHandlerResolver.GetInstance().GetTaxAmount(cartDiscountTotalPerItem, item.Taxes));
            }

            return item.PriceBeforeTaxWithDiscount;
        }
    }
}
