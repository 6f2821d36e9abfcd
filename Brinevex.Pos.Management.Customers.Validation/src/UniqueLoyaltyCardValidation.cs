/*
 * Rejects a customer when any of its loyalty cards is already registered to a different customer.
 * Each card is looked up through the customer facade until the first conflict is found. That card
 * and its owner's name go into the failure message. The batch overload yields only the failing
 * results.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using System.Collections.Generic;
using System.Reflection;

namespace Brinevex.Pos.Management.Customers.Validation
{
    public class UniqueLoyaltyCardValidation : ICustomerValidator
    {
        private static ILogger logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void Initialize() { }

        public ValidationResult Validate(Customer customer)
        {
            // After the loop, this still refers to the customer from the last lookup; it is read
            // only when a conflicting card was recorded, and then it is that card's owner.
            Customer existingCustomer = null;
            string existingLoyaltyCard = null;

            if (customer.LoyaltyCards != null)
            {
                foreach (var item in customer.LoyaltyCards)
                {
                    existingCustomer = Singleton<CustomerFacade>.Instance.FindByLoyaltyCard(item);

                    // A card found on the same customer (matching Id) is not a conflict, so
                    // editing a customer who keeps their own cards passes.
                    if (existingCustomer != null && !existingCustomer.Id.Equals(customer.Id))
                    {
                        existingLoyaltyCard = item;
                        // Stops at the first conflicting card, so the message reports only one
                        // card even if several clash.
                        break;
                    }
                }
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug($"Validating existing loyalty card for {customer.Name}");
            }

            var result = new ValidationResult(true);
 
            if (!string.IsNullOrEmpty(existingLoyaltyCard))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Loyalty card found on another customer found. Validation failed.");
                }
                                
                result.Message = string.Format(Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Cards.Duplicate.Warning"), existingLoyaltyCard, existingCustomer.Name);
                result.Error = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Cards.Duplicate");
                result.IsValid = false;
            }

            return result;
        }

        public IEnumerable<ValidationResult> Validate(IEnumerable<Customer> input)
        {
            foreach (var item in input)
            {
                var result = Validate(item);

                if (!result.IsValid)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Unlike the similar-customer check, a duplicate loyalty card is a required validation.
        /// </summary>
        public bool IsOptional => false;
    }
}
