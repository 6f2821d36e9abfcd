/*
 * Declares no members, so two instances are equal only when they are the same object.
 */
namespace Brinevex.Pos.Core.Models
{
    public class Currency
    {
    }
}
