/*
 * Declares a maximum string length for a property. An optional dotted Path targets a nested
 * property, and LanguageKey supplies the label. The attribute is repeatable.
 */
using System;

namespace Brinevex.Pos.Core.Validation.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field,
                   AllowMultiple = true)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }

        public string Path { get; set; }

        public string LanguageKey { get; set; }
    }
}
