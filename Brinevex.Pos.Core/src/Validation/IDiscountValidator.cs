/*
 * Validates a discount from its event data and returns a ValidationResult.
 */
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core.Validation
{
    public interface IDiscountValidator
    {
        ValidationResult Validate(DiscountEventArgs e);
    }
}
