/*
 * Edit view model for one customer. Assigning Customer replaces its country with the matching
 * entry from the lazily loaded Countries list. A customer with no country gets the company's
 * country or, failing that, the first list entry. Name and SelectedCountry write straight through
 * to the wrapped customer and carry [Required] for validation. OnSave hands the customer to the
 * facade and reports any failure through a notification instead of throwing.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using Brinevex.Common.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Management.Customers.ViewModels
{
    public class CustomerViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Customer _customer;

        private List<Country> _countries;

        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                _customer = value;

                if (value != null)
                {
                    if (value.Country != null)
                    {
                        // Swaps in the list entry with the same Id, so the stored country is the
                        // same object as one in Countries; if no entry matches, Country becomes
                        // null.
                        value.Country = Countries.FirstOrDefault(x => x.Id.Equals(value.Country.Id));
                    }
                    else
                    {
                        // A customer without a country takes the company's country; GetCompany
                        // returning null is absorbed by the ?. operator.
                        var country = BrinevexContainer.Resolve<ICompanyService>().GetCompany()?.Country;

                        if (country != null)
                        {
                            value.Country = Countries.FirstOrDefault(x => x.Id.Equals(country.Id));
                        }
                        else
                        {
                            // With no company country either, the first list entry is used, or
                            // null when the list is empty.
                            value.Country = Countries.FirstOrDefault();

                        }
                    }
                }

                // An empty property name raises change notification for every property, so Name,
                // SelectedCountry and IsDefaultCustomer all refresh at once.
                OnPropertyChanged(string.Empty);
            }
        }

        [Required]
        public string Name
        {
            get
            {
                return Customer?.Name;
            }
            set
            {
                // Requires Customer to be set; with a null Customer this throws a
                // NullReferenceException.
                Customer.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public List<Country> Countries
        {
            get
            {
                if (_countries == null)
                {
                    // Loaded from the facade once, then cached for the lifetime of this view
                    // model.
                    _countries = new List<Country>(Singleton<CustomerFacade>.Instance.GetCountries());
                }

                return _countries;
            }
        }

        [Required]
        public Country SelectedCountry
        {
            get
            {
                return Customer?.Country;
            }
            set
            {
                Customer.Country = value;
                OnPropertyChanged(nameof(SelectedCountry));
            }
        }

        public bool IsDefaultCustomer
        {
            get
            {
                // A null Customer passes null to Equals, which gives false under the usual Equals
                // contract.
                return Singleton<CustomerFacade>.Instance.DefaultCustomer.Id.Equals(Customer?.Id);
            }
        }

        /// <summary>
        /// Returns true only when the facade Save completes without throwing; on failure the error
        /// is logged and shown, and false lets the caller tell the two apart.
        /// </summary>
        public bool OnSave()
        {
            logger.Debug("Save customer $" + Customer.Name);

            try
            {
                Singleton<CustomerFacade>.Instance.Save(Customer);

                return true;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message, NotificationMessageType.Error);

                return false;
            }
        }
    }
}
