using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares user validation rules
    /// </summary>
    public class UserValidator : AttributeValidator<User>
    { }
}
