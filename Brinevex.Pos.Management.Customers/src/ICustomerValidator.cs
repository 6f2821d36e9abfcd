using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;

namespace Brinevex.Pos.Management.Customers
{
    /// <summary>
    /// A check on a customer before it is saved or imported; it runs as a model validator of
    /// Customer (ModelValidator.Validate).
    /// </summary>
    public interface ICustomerValidator : IModelValidator<Customer>
    {
    }
}
