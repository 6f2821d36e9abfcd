/*
 * Gives the rest of the point-of-sale code one shared instance for customer, loyalty-card,
 * country, discount and company operations. Each call is passed unchanged to a customer or company
 * service taken from the container. Both services are resolved on first use through private
 * properties, so no setup call is needed first. Beyond the cached services, the only state kept is
 * the default customer, which is held once a lookup finds it.
 */
namespace Brinevex.Pos.Facade
{
	using Core;
	using Core.Models;
	using Services;
	using System.Collections.Generic;
	using Brinevex.Modularity.Infrastructure;

	public class CustomerFacade : Singleton<CustomerFacade>
	{
		private ICustomerService _customerService;
		private ICompanyService _companyService;
		/// <summary>
		/// Set only by the DefaultCustomer getter and never cleared here, so a running singleton
		/// keeps the first default customer it found even if the stored default later changes.
		/// </summary>
		private Customer _defaultCustomer;

		private ICustomerService CustomerService
		{
			get
			{
				// Resolved lazily and kept for the singleton's lifetime.
				if (_customerService == null)
				{
					_customerService = BrinevexContainer.Resolve<ICustomerService>();
				}

				return _customerService;
			}
		}

		/// <summary>
		/// Follows the same lazy pattern as the customer service. A null from the container is not
		/// kept, so each later access tries to resolve again.
		/// </summary>
		private ICompanyService CompanyService
		{
			get
			{
				if (_companyService == null)
				{
					_companyService = BrinevexContainer.Resolve<ICompanyService>();
				}

				return _companyService;
			}
		}

		public void Save(Customer customer)
		{
			CustomerService.Save(customer);
		}

		public Customer FindSimilar(Customer customer)
		{
			return CustomerService.FindSimilar(customer);
		}

		public Customer GetCustomer(object id)
		{
			return CustomerService.GetCustomer(id);
		}

		public IEnumerable<Customer> GetCustomers()
		{
			// The null-conditional only matters if the container returns null; in that case
			// callers get null, not an empty sequence.
			return CustomerService?.GetCustomers();
		}

		public IEnumerable<Customer> GetEnabledCustomers(bool suppliers = true, bool customers = true)
		{
			return CustomerService?.GetEnabledCustomers(suppliers, customers);
		}

		public IEnumerable<CustomerDiscount> GetCustomerDiscounts(Customer customer)
		{
			return CustomerService.GetCustomerDiscounts(customer);
		}

		/// <summary>
		/// Not cached: each read asks the company service again.
		/// </summary>
		public Company MyCompany => CompanyService.GetCompany();

		public Customer DefaultCustomer
		{
			get
			{
				// Cached after the first non-null lookup; a null result is not cached, so the
				// service is asked again next time.
				return _defaultCustomer ?? (_defaultCustomer = CustomerService.GetDefaultCustomer());
			}
		}

		public IEnumerable<string> GetLoyaltyCards(object id)
		{
			return CustomerService.GetLoyaltyCards(id);
		}

		public IEnumerable<Country> GetCountries()
		{
			return CustomerService.GetCountries();
		}

		public void SaveCountry(Country country)
		{
			CustomerService.SaveCountry(country);
		}

		public Country GetCountry(object id)
		{
			return CustomerService.GetCountry(id);
		}

		public void DeleteCountry(Country country)
		{
			CustomerService.DeleteCountry(country);
		}

		public void Delete(Customer customer)
		{
			CustomerService.Delete(customer);
		}

		public Customer FindByLoyaltyCard(string loyaltyCardNumber)
		{
			return CustomerService.FindbyLoyaltyCard(loyaltyCardNumber);
		}
	}
}
