/*
 * Plugin contract that validates a customer and exposes error text, a message and an optional
 * flag.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Management.Customers
{
    public interface ICustomerValidatorPlugin : IPlugin
    {
        bool Validate(Customer customer);

        string Error {get;}

        string Message { get; }

        bool IsOptional { get; }
    }
}
