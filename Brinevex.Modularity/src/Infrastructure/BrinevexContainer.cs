/*
 * Keeps a process-wide static registry of named instances and of type mappings. Register stores or
 * replaces an instance under a name, by default the full name of T. Resolve looks that name up
 * first, then falls back to the first stored value whose runtime type is exactly T. RegisterType
 * records which concrete type to build for a base type, and GetInstance builds a new instance of
 * it on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Modularity.Infrastructure
{
    public static class BrinevexContainer
    {
        private static Dictionary<string, object> items = new Dictionary<string, object>();

        private static Dictionary<Type, Type> typeMappings = new Dictionary<Type, Type>();

        public static T Resolve<T>(string name)
        {
            if(items.ContainsKey(name))
            {
                // With a reference T, a missing name and no exact type match give null.
                return (T)items[name];
            }

            // An exact type match means that derived instances are never returned from this
            // fallback; a name registered with null matches no type.
            return (T)items.Values.Where(x => x?.GetType() == typeof(T)).FirstOrDefault();
        }

        public static T Resolve<T>()
        {
            return Resolve<T>(typeof(T).FullName);
        }

        public static void Register<T>(T item)
        {
            Register(typeof(T).FullName, item);
        }

        public static void Register(string name, object item)
        {
            if(items.ContainsKey(name))
            {
                items[name] = item;
            }
            else
            {
                items.Add(name, item);
            }
        }

        public static void RegisterType<TFrom, TTo>()
        {
            RegisterType(typeof(TFrom), typeof(TTo));
        }

        public static void RegisterType(Type from, Type to)
        {
            if(!from.IsAssignableFrom(to))
            {
                // For example, RegisterType(typeof(IModule), typeof(string)) throws here, because
                // string does not implement IModule.
                throw new ArgumentException("Type to register must be derived from specified type T.");
            }

            if(typeMappings.ContainsKey(from))
            {
                typeMappings[from] = to;
            }
            else
            {
                typeMappings.Add(from, to);
            }
        }

        public static T GetInstance<T>()
        {
            // An unmapped T throws KeyNotFoundException, and the mapped type needs a public
            // parameterless constructor.
            return (T)Activator.CreateInstance(typeMappings[typeof(T)]);
        }
    }
}
