using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.PaymentTypes.ViewModels;
using Brinevex.Pos.Management.Products.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class PaymentTypeTests
    {
        [Fact]
        public void PaymentTypeIsSavedAndListedAndABlankNameIsRefused()
        {
            using (var till = new Till())
            {
                var editor = new PaymentTypeViewModel { PaymentType = new PaymentType() };
                editor.Name = " ";
                Assert.False(editor.IsValid);

                editor.Name = "Voucher";
                editor.MarkAsPaid = false;
                Assert.True(editor.IsValid);
                Assert.True(editor.Save(false));

                var saved = new PaymentTypesViewModel().Items.Single(x => x.Name == "Voucher");
                Assert.NotNull(saved.Id);
                Assert.True(saved.IsCustomerRequired);
                Assert.False(saved.IsChangeAllowed);
            }
        }

        /// <summary>
        /// The onboarding setup step's VAT rate and payment type pages store each entry on their
        /// Add: a rate, "No tax" and a payment type are listed by the pages opened again, and a
        /// rate deleted is gone; a sale paid with the payment type added is stored paid.
        /// </summary>
        [Fact]
        public void SetupStepPagesStoreEachVatRateAndPaymentTypeOnAdd()
        {
            using (var till = new Till())
            {
                var rates = new OnboardingVATRatesViewModel();
                Assert.Empty(rates.Items);
                rates.Name = "VAT 25";
                rates.Rate = 25m;
                rates.Add.Execute(null);
                rates.AddDefaultTaxRate.Execute(null);
                Assert.Equal(new[] { "VAT 25 (25%)", "No tax (0%)" }, new OnboardingVATRatesViewModel().Items.Select(x => x.ToString()));

                rates.DeleteTax.Execute(rates.Items[0]);
                Assert.Equal("No tax", new OnboardingVATRatesViewModel().Items.Single().Name);

                new OnboardingPaymentTypeViewModel { Name = "Card" }.Add.Execute(null);
                var types = new OnboardingPaymentTypeViewModel().Items;
                Assert.Equal(new[] { "Cash", "Card" }, types.Select(x => x.Name));

                var order = till.NewOrder();
                till.Add(order, till.Product("Tea", 4m), 1);
                Assert.Equal(PaidStatus.Paid, till.Pay(order, new Payment(types[1], 4m)).PaidStatus);
            }
        }
    }
}
