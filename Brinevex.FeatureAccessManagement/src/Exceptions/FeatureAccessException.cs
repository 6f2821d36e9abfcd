/*
 * Exception raised when a callback gate is refused because the feature cannot change.
 */
using System;

namespace Brinevex.FeatureAccessManagement.Exceptions
{
    public class FeatureAccessException : Exception
    {
        public FeatureAccessException()
        {

        }

        public FeatureAccessException(string message) : base(message)
        {

        }
    }
}
