/*
 * Base for the attributes that mark catalog types; subclasses fix InitializationType, and a null
 * Name falls back to the type's full name.
 */
using System;

namespace Brinevex.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public abstract class PluggableAttribute : Attribute
    {
        public abstract InitializationType InitializationType { get; }

        public string Name { get; set; }

        public string I18nKey { get; set; }
    }
}
