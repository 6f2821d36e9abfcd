// Stand-in for FastReport's RegisteredObjects: the data connection types that templates may use.
using System;
using System.Collections.Generic;

namespace FastReport.Utils
{
    public static class RegisteredObjects
    {
        private static readonly List<Type> connections = new List<Type>();

        public static void AddConnection(Type connectionType)
        {
            if (!connections.Contains(connectionType))
            {
                connections.Add(connectionType);
            }
        }
    }
}
