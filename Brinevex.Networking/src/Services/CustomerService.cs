/*
 * Service over the customer and country repositories. Both Save methods insert when the Id is null
 * and update otherwise, and most lookups pass straight through. Delete refuses the customer with
 * Id 1, which GetDefaultCustomer reads as the default customer.
 */
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Networking.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Brinevex.Networking.Services
{
    public class CustomerService : ICustomerService
    {
        private readonly CustomerRepository customerRepository = new CustomerRepository();
        private readonly CountryRepository countryRepository = new CountryRepository();

        public void Save(Customer customer)
        {
            // The choice rests only on Id, so an object whose Id is set is always sent to Update,
            // even when no row holds it.
            if (customer.Id == null)
            {
                customerRepository.Insert(customer);
            }
            else
            {
                customerRepository.Update(customer);
            }
        }

        public IEnumerable<CustomerDiscount> GetCustomerDiscounts(Customer customer)
        {
            return customerRepository.GetDiscounts(customer);
        }

        public IEnumerable<CustomerDiscount> GetCustomerDiscounts(Customer customer, Product product)
        {
            // Unlike the one-argument overload, only the two Ids are passed. A null customer or
            // product throws NullReferenceException here.
            return customerRepository.GetDiscounts(customer.Id, product.Id);
        }

        public IEnumerable<Customer> GetCustomers()
        {
            return customerRepository.All();
        }

        public void Delete(Customer customer)
        {
            // Convert.ToInt32 matches Id 1 whether it is held as an int, a long or the string "1".
            // A null Id skips the check and goes to Delete unchanged, and a non-numeric string Id
            // throws FormatException.
            if (customer.Id != null && Convert.ToInt32(customer.Id) == 1)
            {
                throw new Exception("Default customer cannot be deleted.");
            }

            customerRepository.Delete(customer.Id);
        }

        public Customer GetCustomer(object id)
        {
            return customerRepository.GetById(id);
        }

        public IEnumerable<Country> GetCountries()
        {
            return countryRepository.All();
        }

        public void SaveCountry(Country country)
        {
            if (country.Id == null)
            {
                countryRepository.Insert(country);
            }
            else
            {
                countryRepository.Update(country);
            }
        }

        public void DeleteCountry(Country country)
        {
            countryRepository.Delete(country.Id);
        }

        public Country GetCountry(object id)
        {
            return countryRepository.GetById(id);
        }

        public Customer GetDefaultCustomer()
        {
            // This is the same Id that Delete refuses to remove.
            return customerRepository.GetById(1);
        }

        public IEnumerable<string> GetLoyaltyCards(object id)
        {
            return customerRepository.GetLoyaltyCards(id);
        }

        public Customer FindbyLoyaltyCard(string loyaltyCardNumber)
        {
            return customerRepository.FindByLoyaltyCard(loyaltyCardNumber);
        }

        public IEnumerable<Customer> GetEnabledCustomers(bool suppliers, bool customers)
        {
            return customerRepository.GetEnabledCustomers(suppliers, customers);
        }

        public bool HasCustomers()
        {
            return customerRepository.HasCustomers();
        }

        public Customer FindSimilar(Customer customer)
        {
            return customerRepository.FindSimilar(customer);
        }

        public void Import(IEnumerable<Customer> customers)
        {
            customerRepository.Import(customers);
        }
    }
}
