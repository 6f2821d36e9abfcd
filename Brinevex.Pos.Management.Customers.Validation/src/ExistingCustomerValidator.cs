/*
 * Flags a customer as a possible duplicate when the customer facade finds a similar existing
 * record. The result is marked invalid but ignorable, and its message names the other customer and
 * lists which contact fields match. The batch overload reuses the single-customer check and keeps
 * only the failures.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brinevex.Pos.Management.Customers.Validation
{
    public class ExistingCustomerValidator : ICustomerValidator
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void Initialize() { }

        public ValidationResult Validate(Customer customer)
        {
            var similar = Singleton<CustomerFacade>.Instance.FindSimilar(customer);

            // Starts as valid and only flips to invalid when a similar record exists; CanIgnore
            // copies IsOptional, so every result from this validator can be overridden.
            var result = new ValidationResult(true)
            {
                CanIgnore = IsOptional
            };

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Validating existing customer for {customer.Name}");
            }

            if (similar != null)
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Similar customer found. Validation failed.");
                }

                // Holds translated, lower-cased field labels for each value the two customers
                // share; it stays empty if none of the four checked fields match.
                var props = new List<string>();

                if (customer.Name.Equals(similar.Name, StringComparison.OrdinalIgnoreCase))
                {
                    props.Add(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.General.Name").ToLower());
                }
                // Tax number, email and phone are compared only when the new customer has a value,
                // so a missing field never counts as a match. Name is compared without this guard.
                if (customer.TaxNumber != null && customer.TaxNumber.Equals(similar.TaxNumber, StringComparison.OrdinalIgnoreCase))
                {
                    props.Add(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.General.TaxNumber").ToLower());
                }
                if (customer.Email != null && customer.Email.Equals(similar.Email, StringComparison.OrdinalIgnoreCase))
                {
                    props.Add(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.General.Email").ToLower());
                }
                if (customer.PhoneNumber != null && customer.PhoneNumber.Equals(similar.PhoneNumber, StringComparison.OrdinalIgnoreCase))
                {
                    props.Add(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.General.PhoneNumber").ToLower());
                }

                // The warning text gets the similar customer's name and the joined labels, e.g.
                // matching name and email gives "name, email".
                result.Message = string.Format(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.Existing.Warning"), similar.Name, string.Join(", ", props.ToArray()));
                result.Error = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.Existing");
                result.IsValid = false;
            }

            return result;
        }

        /// <summary>
        /// Runs lazily as an iterator, so no lookups happen until the caller enumerates, and valid
        /// customers produce no entry.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(IEnumerable<Customer> input)
        {
            foreach(var item in input)
            {
                var result = Validate(item);

                if(!result.IsValid)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Marks duplicate-customer warnings as ones the caller may choose to ignore.
        /// </summary>
        public bool IsOptional => true;
    }
}
