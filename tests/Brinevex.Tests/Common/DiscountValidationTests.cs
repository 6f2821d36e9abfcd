using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Xunit;

namespace Brinevex.Tests.Common
{
    /// <summary>
    /// DiscountValidationExecutor and CostPriceValidator show their warning through IDialogService,
    /// whose signature holds the WPF MessageBoxButton, so they cannot run here; the rule itself is
    /// CostPriceDiscountValidator's.
    /// </summary>
    public class DiscountValidationTests
    {
        private static Order OrderOf(out OrderItem item)
        {
            // 12.00 with 20% tax is 10.00 before tax, against a cost of 8.00.
            item = new OrderItem { Product = new Product { Id = 1, Name = "Tea", Cost = 8m }, Price = 12m, Quantity = 1, Taxes = new TaxList(new[] { new Tax { Id = 1L, Name = "VAT 20", Rate = 20 } }) };
            return new Order { item };
        }

        [Fact]
        public void DiscountTakingThePriceBelowCostIsRefusedAndOneAboveCostPasses()
        {
            TranslationService.LanguageDictionary["Validations.Discount.CostPrice.Error.Message"] = "Below cost: {0}";
            ApplicationData.Instance.ValidateCostPrice = true;
            var order = OrderOf(out var item);
            var validator = new CostPriceDiscountValidator();

            // 30% leaves 7.00 before tax; the order itself keeps its undiscounted item.
            var refused = validator.Validate(new DiscountEventArgs { Order = order, Item = item, ItemDiscount = new Discount(30m) });

            Assert.False(refused.IsValid);
            Assert.True(refused.CanIgnore);
            Assert.Equal("Below cost: Tea", refused.Message);
            Assert.False(order[0].Discount.IsSet());

            // A 10% cart discount leaves 9.00.
            Assert.Null(validator.Validate(new DiscountEventArgs { Order = order, OrderDiscount = new Discount(10m) }));
        }

        [Fact]
        public void CostPriceIsNotCheckedWhenTheSettingIsOff()
        {
            ApplicationData.Instance.ValidateCostPrice = false;
            var order = OrderOf(out var item);

            Assert.Null(new CostPriceDiscountValidator().Validate(new DiscountEventArgs { Order = order, Item = item, ItemDiscount = new Discount(50m) }));

            ApplicationData.Instance.ValidateCostPrice = true;
        }
    }
}
