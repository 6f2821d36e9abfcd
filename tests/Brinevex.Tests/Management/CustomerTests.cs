using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Loyalty.ViewModels;
using Brinevex.Pos.Management.Customers.Validation;
using Brinevex.Pos.Management.Customers.ViewModels;
using Brinevex.Pos.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;

namespace Brinevex.Tests.Management
{
    [Collection(TillCollection.Name)]
    public class CustomerTests
    {
        /// <summary>
        /// The customer editor, opened on a new customer as the tab's New opens it, saves it on a
        /// fresh database with a country of its list; it is offered on the payment page and found
        /// by its loyalty card; a second customer with the same card is refused, and one with the
        /// same name only warned about.
        /// </summary>
        [Fact]
        public void SavedCustomerIsFoundAndASecondCustomerWithItsLoyaltyCardIsRefused()
        {
            using (var till = new Till())
            {
                var editor = new CustomerViewModel { Customer = new Customer { LoyaltyCards = new List<string> { "L-77" } } };
                Assert.False(editor.IsValid);
                editor.Name = "Harbour Cafe";
                Assert.True(editor.IsValid);
                Assert.True(editor.OnSave());
                Assert.Contains(new PaymentViewModel().Customers, x => x.Name == "Harbour Cafe");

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

        /// <summary>
        /// The loyalty cards tab adds a card to the customer of the editor, which its save stores
        /// with the customer, found by the card's number.
        /// </summary>
        [Fact]
        public void CardAddedOnTheLoyaltyCardsTabIsStoredWithTheCustomer()
        {
            using (var till = new Till())
            {
                var editor = new CustomerViewModel { Customer = new Customer { Name = "Harbour Cafe" } };
                var cards = new LoyaltyCardsViewModel { Customer = editor.Customer, CardNumber = "L-5" };
                cards.AddCard.Execute(null);
                cards.ApplyLoyaltyCards();
                Assert.True(editor.OnSave());

                Assert.Equal(editor.Customer.Id, Singleton<CustomerFacade>.Instance.FindByLoyaltyCard("L-5").Id);
            }
        }

        /// <summary>
        /// The discounts tab adds discounts on two products and a group of the loaded catalog,
        /// one removed; the editor's save stores the others with their values.
        /// </summary>
        [Fact]
        public void DiscountsEditedOnTheDiscountsTabAreStoredWithTheCustomer()
        {
            using (var till = new Till())
            {
                till.Product("Tea", 4m);
                till.Product("Water", 1m);
                till.Products.Save(new ProductGroup { Name = "Drinks" });
                var catalog = Singleton<ProductFacade>.Instance;
                catalog.LoadProducts();
                var editor = new CustomerViewModel { Customer = new Customer { Name = "Harbour Cafe" } };
                var tab = new DiscountsViewModel { Customer = editor.Customer };
                tab.AddItem.Execute(catalog.ProductList.Single(x => x.Name == "Tea"));
                tab.AddItem.Execute(catalog.ProductList.Single(x => x.Name == "Water"));
                tab.AddItem.Execute(catalog.ProductGroups.Values.Single(x => x.Name == "Drinks"));
                tab.RemoveDiscount.Execute(tab.Discounts[1]);
                tab.Discounts[0].Value = 5m;
                tab.Discounts[1].Value = 10m;
                tab.ApplyDiscounts();
                Assert.True(editor.OnSave());

                var stored = Singleton<CustomerFacade>.Instance.GetCustomerDiscounts(editor.Customer);
                Assert.Equal(new[] { ("Drinks", 10m), ("Tea", 5m) }, stored.Select(x => (x.Item.Name, x.Value)).OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// The customers tab, its search options read as the view binds them, finds a customer by
        /// part of its name by default and, with the phone number chosen, by part of its number.
        /// </summary>
        [Fact]
        public void CustomersTabFindsACustomerByNameAndByPhoneNumber()
        {
            using (var till = new Till())
            {
                Singleton<CustomerFacade>.Instance.Save(new Customer { Name = "Harbour Cafe", PhoneNumber = "555-0101" });
                Singleton<CustomerFacade>.Instance.Save(new Customer { Name = "Dock Bar", PhoneNumber = "777-0202" });
                var tab = new CustomersViewModel();
                var options = tab.SearchOptions;
                Assert.Contains(tab.Items, x => x.Name == "Dock Bar");

                tab.SearchText = "harb";
                Assert.Equal("Harbour Cafe", tab.Items.Single().Name);

                tab.SearchOption = options.Single(x => x.Type == CustomersViewModel.CustomerSearchOption.SearchOptionType.PhoneNumber);
                tab.SearchText = "0202";
                Assert.Equal("Dock Bar", tab.Items.Single().Name);
            }
        }

        /// <summary>
        /// A customer added on the tab and one edited there (the editor hands back the customer
        /// reloaded, a new instance) stay as saved once a search is cleared.
        /// </summary>
        [Fact]
        public void CustomersTabKeepsAnAddedAndAnEditedCustomerAfterASearchIsCleared()
        {
            using (var till = new Till())
            {
                Singleton<CustomerFacade>.Instance.Save(new Customer { Name = "Harbour Cafe" });
                var tab = new CustomersViewModel();
                var options = tab.SearchOptions;

                var added = new Customer { Name = "Dock Bar" };
                Singleton<CustomerFacade>.Instance.Save(added);
                tab.AddCustomer(added);
                tab.SelectedItem = tab.Items.Single(x => x.Name == "Harbour Cafe");
                var edited = Singleton<CustomerFacade>.Instance.GetCustomer(tab.SelectedItem.Id);
                edited.Name = "Harbour Bistro";
                Singleton<CustomerFacade>.Instance.Save(edited);
                tab.UpdateCustomer(edited);

                tab.SearchText = "dock";
                tab.SearchText = string.Empty;
                Assert.Contains(added, tab.Items);
                Assert.Contains(edited, tab.Items);
                Assert.DoesNotContain(tab.Items, x => x.Name == "Harbour Cafe");
            }
        }
    }
}
