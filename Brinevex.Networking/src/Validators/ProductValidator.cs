using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares product validation rules
    /// </summary>
    public class ProductValidator : AttributeValidator<Product>
    { }
}
