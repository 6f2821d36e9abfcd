using System;

namespace Brinevex.Modularity
{
    /// <summary>
    /// Thrown under the Throw strategy, or when a Startup item depends on an OnDemand item.
    /// ModuleName is set only in the second case.
    /// </summary>
    public class MissingDependenciesException : ModularityException
    {
        /// <summary>
        /// Exception thrown when missing dependencies is detected and catalog is marked to throw exception in such situation.
        /// </summary>
        public MissingDependenciesException() : base("Missing dependencies detected")
        {

        }

        public MissingDependenciesException(string message) : base(message)
        {

        }

        public string ModuleName { get; set; }
    }
}
