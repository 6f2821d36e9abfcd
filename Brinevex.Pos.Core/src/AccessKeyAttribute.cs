using System;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// The security key a user must hold to see the marked screen.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AccessKeyAttribute : Attribute
    {
        public AccessKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
