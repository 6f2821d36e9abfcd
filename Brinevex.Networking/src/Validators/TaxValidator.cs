using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Networking.Validators
{
    /// <summary>
    /// Declares tax validation rules
    /// </summary>
    public class TaxValidator : AttributeValidator<Tax>
    { }
}
