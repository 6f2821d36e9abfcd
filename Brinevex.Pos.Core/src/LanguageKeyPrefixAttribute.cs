/*
 * Attaches one string prefix to a class, which AttributeValidator joins with property names to
 * form translation keys.
 */
using System;

namespace Brinevex.Pos.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class LanguageKeyPrefixAttribute : Attribute
    {
        public LanguageKeyPrefixAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
