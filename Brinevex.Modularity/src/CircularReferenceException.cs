/*
 * Thrown when dependency sorting finds no item free of dependencies, or a module depends on
 * itself.
 */
namespace Brinevex.Modularity
{
    public class CircularReferenceException : ModularityException
    {
        public CircularReferenceException() : base("Circular reference found.")
        {

        }

        public CircularReferenceException(string message) : base(message)
        {

        }
    }
}
