using System.Collections.Generic;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.Customers.Validation;
using Brinevex.Pos.Management.Customers.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class CustomerTests
    {
        /// <summary>
        /// The customer editor saves a customer on a fresh database, with a country of its list,
        /// that is then found by its loyalty card; a second customer with the same card is
        /// refused, and one with the same name only warned about.
        /// </summary>
        [Fact]
        public void SavedCustomerIsFoundAndASecondCustomerWithItsLoyaltyCardIsRefused()
        {
            using (var till = new Till())
            {
                var editor = new CustomerViewModel { Customer = new Customer { IsCustomer = true, LoyaltyCards = new List<string> { "L-77" } } };
                Assert.False(editor.IsValid);
                editor.Name = "Harbour Cafe";
                Assert.True(editor.IsValid);
                Assert.True(editor.OnSave());

                var found = Singleton<CustomerFacade>.Instance.FindByLoyaltyCard("L-77");
                Assert.Equal("Harbour Cafe", found.Name);
                Assert.NotNull(found.Country);

                var second = new Customer { Name = "Other", LoyaltyCards = new List<string> { "L-77" } };
                var refused = new UniqueLoyaltyCardValidation().Validate(second);
                Assert.False(refused.IsValid);
                Assert.False(refused.CanIgnore);
                Assert.True(new UniqueLoyaltyCardValidation().Validate(found).IsValid);

                var sameName = new ExistingCustomerValidator().Validate(new Customer { Name = "Harbour Cafe" });
                Assert.False(sameName.IsValid);
                Assert.True(sameName.CanIgnore);
            }
        }
    }
}
