/*
 * Asks the cashier to confirm when an item's price without tax is below the product cost, and
 * passes the outcome to OnValidate.
 */
using System.Windows;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Common
{
	public class CostPriceValidator : OrderItemValidatorBase
	{
		public override string NotAllowedMessage => null;

		public override bool AllowRepeatRound => true;
        public override bool SkipOnVoid => true;

        public override void Validate(Order order, OrderItem item)
		{
			// Stays true when the check is off, the cost is not positive, or the price covers the
			// cost.
			var result = true;

			if (ApplicationData.Instance.ValidateCostPrice && item.Product.Cost > decimal.Zero)
			{
				var basePrice = item.Price - TaxHandlerResolver.GetInstance().GetTaxAmount(item.Price, item.Taxes);

				if (basePrice < item.Product.Cost)
				{
					// Yes confirms, while No or a dialog closed without an answer gives false
					// through GetValueOrDefault.
					result = BrinevexContainer.Resolve<IDialogService>().ShowDialog(TranslationService.GetTranslation("Validations.CostPrice.Error.Message"),
						TranslationService.GetTranslation("Validations.CostPrice.Error"), MessageBoxButton.YesNo, DialogType.Warning).GetValueOrDefault();
				}
			}

			OnValidate(result);
		}
	}
}
