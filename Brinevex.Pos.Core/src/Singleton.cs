/*
 * Keeps one lazily created shared instance for each T. Instance builds it under a lock on first
 * access, and every construction through this base overwrites the stored instance.
 */
namespace Brinevex.Pos.Core
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static readonly object locker = new object();

        private static T instance;

        protected Singleton()
        {
            instance = this as T;
        }

        public static T Instance
        {
            get
            {
                lock (locker)
                {
                    if (instance == null)
                        instance = new T();
                }

                return instance;
            }
        }
    }
}
