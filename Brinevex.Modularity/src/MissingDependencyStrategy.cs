/*
 * Choices for handling a missing module dependency: throw, ignore or remove.
 */
namespace Brinevex.Modularity
{
    public enum MissingDependencyStrategy
    {
        ThrowException,

        Ignore,

        Remove
    }
}
