using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares cash register validation rules
    /// </summary>
    public class CashRegisterValidator : AttributeValidator<CashRegister>
    { }
}
