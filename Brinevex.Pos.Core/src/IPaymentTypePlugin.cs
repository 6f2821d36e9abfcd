/*
 * Plugin holding a settable payment type; Validate returns a ValidationResult and Save returns a
 * bool.
 */
using Brinevex.Modularity;
using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.Core
{
    public interface IPaymentTypePlugin : IPlugin
    {
        PaymentType PaymentType { get; set; }

        ValidationResult Validate();
        bool Save();
    }
}
