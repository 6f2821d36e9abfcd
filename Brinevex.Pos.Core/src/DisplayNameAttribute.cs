using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Label of an enum value, e.g. a code page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
