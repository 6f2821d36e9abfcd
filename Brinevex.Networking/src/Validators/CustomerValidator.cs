using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Validates customer properties against declared rules
    /// </summary>
    public class CustomerValidator : AttributeValidator<Customer>
    { }
}
