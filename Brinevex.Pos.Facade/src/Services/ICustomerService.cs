/*
 * Contract for the customer store. Customers can be saved, deleted, listed, imported, and looked
 * up by id, loyalty card or similarity; their discounts can be read, and the country list is kept
 * alongside.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.Generic;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// Customers, their discounts and loyalty cards, and countries.
    /// </summary>
    public interface ICustomerService
    {
        /// <summary>
        /// Inserts a customer without Id, updates any other.
        /// </summary>
        void Save(Customer customer);

        void Delete(Customer customer);

        Customer GetCustomer(object id);

        IEnumerable<Customer> GetCustomers();

        IEnumerable<Customer> GetEnabledCustomers(bool suppliers, bool customers);

        Customer GetDefaultCustomer();

        Customer FindSimilar(Customer customer);

        Customer FindbyLoyaltyCard(string loyaltyCardNumber);

        IEnumerable<string> GetLoyaltyCards(object id);

        IEnumerable<CustomerDiscount> GetCustomerDiscounts(Customer customer);

        /// <summary>
        /// This overload also takes a product.
        /// </summary>
        IEnumerable<CustomerDiscount> GetCustomerDiscounts(Customer customer, Product product);

        /// <summary>
        /// Tells whether any customer exists at all.
        /// </summary>
        bool HasCustomers();

        void Import(IEnumerable<Customer> customers);

        IEnumerable<Country> GetCountries();

        Country GetCountry(object id);

        void SaveCountry(Country country);

        void DeleteCountry(Country country);
    }
}
