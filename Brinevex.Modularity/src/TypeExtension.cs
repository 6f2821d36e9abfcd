/*
 * Reads the custom attributes of type T from a type and returns them as an array. With inherit
 * false, only attributes declared on the type itself are returned. With inherit true, the search
 * covers the type, each base class and every implemented interface, so an attribute such as
 * ModuleDependency placed on an interface also counts for a class that implements it. Duplicates
 * are then removed with Distinct.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Brinevex.Modularity
{
    public static class TypeExtension
    {
        public static IEnumerable<T> GetCustomAttributes<T>(this Type type) where T : Attribute
        {
            return GetCustomAttributes(type, typeof(T), false).Select(arg => (T)arg).ToArray();
        }

        public static IEnumerable<T> GetCustomAttributes<T>(this Type type, bool inherit) where T : Attribute
        {
            return GetCustomAttributes(type, typeof(T), inherit).Select(arg => (T)arg).ToArray();
        }

        private static IEnumerable<object> GetCustomAttributes(Type type, Type attributeType, bool inherit)
        {
            if (!inherit)
            {
                return type.GetCustomAttributes(attributeType, false);
            }
            else
            {
                var collection = new Collection<object>();

                var current = type;
                do
                {
                    // Each level is queried with inherit true, so base-class attributes are
                    // collected more than once; Distinct drops them later, because Attribute
                    // equality compares field values.
                    Apply(current.GetCustomAttributes(attributeType, true), collection.Add);
                    current = current.BaseType;
                }
                while (current != null);

                foreach (var @interface in type.GetInterfaces())
                {
                    Apply(GetCustomAttributes(@interface, attributeType, true), collection.Add);
                }

                var result = new object[collection.Count];
                collection.CopyTo(result, 0);

                return result.Distinct();
            }
        }

        private static void Apply<T>(this IEnumerable<T> enumerable, Action<T> function)
        {
            foreach (var item in enumerable)
                function(item);
        }
    }
}
