/*
 * Product plugin that adds a Validate step returning a bool and a message.
 */
namespace Brinevex.Pos.Core
{
    public interface IValidatedProductPlugin : IProductPlugin
    {    
        bool Validate(out string message);
    }
}
