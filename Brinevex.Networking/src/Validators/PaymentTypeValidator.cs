using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares payment type validation rules
    /// </summary>
    public class PaymentTypeValidator : AttributeValidator<PaymentType>
    { }
}
