using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using System.Collections.Generic;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares company validation rules
    /// </summary>
    public class CompanyValidator : AttributeValidator<Company>
    {
        /// <summary>
        /// Validates instance against rules
        /// </summary>
        /// <param name="input">Instance to validate</param>
        /// <returns>Validation result</returns>
        public override ValidationResult Validate(Company input)
        {
            // Adds no rules beyond the attribute-based ones declared on Company; extra checks
            // would go between the base call and the return.
            ValidationResult result = base.Validate(input);

            return result;
        }

        /// <summary>
        /// <see cref="Validate(Company)"/>
        /// </summary>
        /// <param name="input">Instance to validate</param>
        /// <returns>Validation result</returns>
        public override IEnumerable<ValidationResult> Validate(IEnumerable<Company> input)
        {
            // Lazily yields the base results one by one, so validation runs only as the caller
            // enumerates.
            foreach (ValidationResult result in base.Validate(input))
            {
                yield return result;
            }
        }
    }
}
