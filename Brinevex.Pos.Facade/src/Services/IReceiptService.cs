
/*
 * Declares an empty class here, with no fields, methods or state.
 */
namespace Brinevex.Pos.Facade.Services
{
    public class IReceiptService
    {
    }
}
