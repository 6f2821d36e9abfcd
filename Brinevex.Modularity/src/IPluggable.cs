/*
 * Contract for a component with a parameterless Initialize entry point.
 */
namespace Brinevex.Modularity
{
    public interface IPluggable
    {
        void Initialize();
    }
}
