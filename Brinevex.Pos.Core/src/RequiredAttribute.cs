using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Marks a view model property that must have a value; a null, empty or blank value fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }
}
