/*
 * Rejects a proposed order or item discount when it would price any line below product cost, with
 * a failure the cashier may ignore. It clones the order, applies the proposed discounts to the
 * copy, and names every offending product. It returns null when the check is disabled or nothing
 * fails.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using System;
using System.Linq;

namespace Brinevex.Pos.Common
{
	public class CostPriceDiscountValidator : IDiscountValidator
	{
		public ValidationResult Validate(DiscountEventArgs e)
		{
			if (!ApplicationData.Instance.ValidateCostPrice)
			{
				return null;
			}

			// Stays -1 when there is no item or the item is not in the order, so no item discount
			// is applied.
			int index = -1;

			if (e.Item != null)
			{
				index = e.Order.IndexOf(e.Item);
			}

			var orderSimulation = e.Order.Clone() as Order;

			if (e.OrderDiscount != null)
			{
				orderSimulation.Discount.CopyFrom(e.OrderDiscount);
			}

			if (index >= 0 && e.ItemDiscount != null)
			{
				orderSimulation[index].Discount.CopyFrom(e.ItemDiscount);
			}

			var productsNames = orderSimulation.Where(x => IsPriceBelowCostPrice(orderSimulation, x)).Select(x => x.Product.Name);

			if (productsNames.Any())
			{
				return new ValidationResult(false)
				{
					Message = string.Format(TranslationService.GetTranslation("Validations.Discount.CostPrice.Error.Message"), string.Join(", ", productsNames)),
					Error = TranslationService.GetTranslation("Validations.Discount.CostPrice.Error"),
					CanIgnore = true
				};
			}

			return null;
		}

		private bool IsPriceBelowCostPrice(Order order, OrderItem item)
		{
			// Products with zero or negative cost are never flagged.
			if (item.Product.Cost <= decimal.Zero)
			{
				return false;
			}

			// Example: a line total of 24 for 2 units gives 12 per unit; if the tax on 12 is 2,
			// the base of 10 is below a cost of 11.
			var price = TaxHandlerResolver.GetInstance().GetItemTotalAfterCartDiscount(order, order, item) / item.Quantity;

			var priceBase = price - TaxHandlerResolver.GetInstance().GetTaxAmount(price, item.Taxes);

			return priceBase < item.Product.Cost;
		}
	}
}
