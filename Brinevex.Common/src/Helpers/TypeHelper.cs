using System.Reflection;

namespace Brinevex.Common.Helpers
{
    public static class TypeHelper
    {
        /// <summary>
        /// Reads a dotted property path, such as "Customer.Name", from an object. A missing property
        /// or a null on the way gives null.
        /// </summary>
        public static object GetPropertyValue(object source, string propertyPath)
        {
            object value = source;

            foreach (string name in propertyPath.Split('.'))
            {
                if (value == null)
                {
                    return null;
                }

                PropertyInfo property = value.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                if (property == null)
                {
                    return null;
                }

                value = property.GetValue(value, null);
            }

            return value;
        }
    }
}
