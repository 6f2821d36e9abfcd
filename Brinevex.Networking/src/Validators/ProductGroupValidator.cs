using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares product group validation rules
    /// </summary>
    public class ProductGroupValidator : AttributeValidator<ProductGroup>
    { }
}
