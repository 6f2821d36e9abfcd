/*
 * Base exception for catalog errors; circular-reference and missing-dependency exceptions derive
 * from it.
 */
using System;

namespace Brinevex.Modularity
{
    public class ModularityException : Exception
    {
        public ModularityException()
        {

        }

        public ModularityException(string message) : base(message)
        {

        }
    }
}
