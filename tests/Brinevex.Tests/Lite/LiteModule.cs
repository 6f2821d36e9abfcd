using System;
using Brinevex.Storage.Local;

namespace Brinevex.Tests.Lite
{
    /// <summary>
    /// A Lite module's repository on the test database, made as its module makes it with
    /// SQLiteRepositoryInitializer.Init; the class may be internal to the module.
    /// </summary>
    public static class LiteModule
    {
        public static T Repository<T>(Type module, string name, string file)
        {
            var type = module.Assembly.GetType(name, true);
            return (T)typeof(SQLiteRepositoryInitializer).GetMethod(nameof(SQLiteRepositoryInitializer.Init), new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { file });
        }
    }
}
