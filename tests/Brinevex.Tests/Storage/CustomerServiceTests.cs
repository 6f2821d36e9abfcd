/*
 * Checks CustomerService and one OrderService call against a fresh Lite database in each test. A
 * saved customer must keep its group discount, be found by email and by loyalty card, and be
 * listed as enabled. Deleting that customer must also remove its discounts. The default customer
 * cannot be deleted, and a stored product discount must be applied to an order line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Services;
using Xunit;

namespace Brinevex.Tests.Storage
{
    public class CustomerServiceTests
    {
        [Fact]
        public void SavedCustomerKeepsItsDiscountIsFoundAndIsDeleted()
        {
            using (var db = new LiteDatabase())
            {
                // The group is saved before the customer, so the discount points at a stored
                // group, and its name is read back through the discount.
                var group = new ProductGroup { Name = "Drinks" };
                new ProductService(db.File).Save(group);
                var service = new CustomerService(db.File);
                var customer = new Customer { Name = "Acme", Email = "shop@acme.test", IsCustomer = true, LoyaltyCards = new List<string> { "L-1" } };
                customer.Discounts = new List<CustomerDiscount> { new CustomerDiscount { DiscountType = DiscountTarget.Group, Item = group, Value = 10m } };

                service.Save(customer);

                var discount = service.GetCustomerDiscounts(customer).Single();
                Assert.Equal(10m, discount.Value);
                Assert.Equal("Drinks", discount.Item.Name);
                // A different name with the same email still finds the saved customer, so this
                // match rests on the email.
                Assert.Equal(customer.Id, service.FindSimilar(new Customer { Name = "Other", Email = "shop@acme.test" }).Id);
                Assert.Equal(customer.Id, service.FindbyLoyaltyCard("L-1").Id);
                Assert.Contains(service.GetEnabledCustomers(false, true), x => x.Name == "Acme");

                service.Delete(customer);

                Assert.Null(service.GetCustomer(customer.Id));
                // After Delete, both the customer and its discount rows are gone.
                Assert.Empty(service.GetCustomerDiscounts(customer));
            }
        }

        [Fact]
        public void DefaultCustomerCannotBeDeleted()
        {
            using (var db = new LiteDatabase())
            {
                var service = new CustomerService(db.File);

                Assert.Throws<Exception>(() => service.Delete(service.GetDefaultCustomer()));
                // On a fresh database the default customer exists, yet HasCustomers does not count
                // it.
                Assert.False(service.HasCustomers());
            }
        }

        [Fact]
        public void CustomerDiscountOnAProductIsAppliedToAnOrderItem()
        {
            using (var db = new LiteDatabase())
            {
                var product = new Product { Name = "Cola", Price = 2m };
                new ProductService(db.File).Save(product);
                var customer = new Customer { Name = "Acme" };
                customer.Discounts = new List<CustomerDiscount> { new CustomerDiscount { DiscountType = DiscountTarget.Product, Item = product, Value = 15m } };
                new CustomerService(db.File).Save(customer);
                var item = new OrderItem { Product = product, Quantity = 1, Price = 2m };

                // ApplyDiscount must return true for the customer's product discount of 15. It
                // sets that value on the line and marks it as a customer discount.
                Assert.True(new OrderService(db.File).ApplyDiscount(customer, item));
                Assert.Equal(15m, item.Discount.Value);
                Assert.Equal(DiscountAppliedType.CustomerDiscount, item.DiscountAppliedType);
            }
        }
    }
}
