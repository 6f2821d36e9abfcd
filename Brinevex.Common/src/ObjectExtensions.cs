using System;

namespace Brinevex.Common
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> naming the argument when the value is null.
        /// </summary>
        public static void ThrowIfNull(this object value, string name = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
