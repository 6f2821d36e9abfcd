/*
 * Contract with one parameterless Resolve call that returns nothing.
 */
namespace Brinevex.Pos.Core
{
    public interface IConnectionResolver
    {
        void Resolve();
    }
}
