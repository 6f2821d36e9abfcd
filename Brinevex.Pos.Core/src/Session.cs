using System;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Process-wide key/value store shared by all callers; entries live until removed or cleared.
    /// </summary>
    public static class Session
    {
        private static readonly Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        private static SessionKeysIndexer _indexer;
        /// <summary>
        /// A null value never gets stored: it removes an existing key, and for a new key nothing
        /// happens.
        /// </summary>
        public static void Set(string key, object value)
        {
            if (_dictionary.ContainsKey(key))
            {
                if (value != null)
                {
                    _dictionary[key] = value;
                }
                else
                {
                    _dictionary.Remove(key);
                }
            }
            else if (value != null)
            {
                _dictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Sets object with based on the object type.
        /// <para>Uses the object type name as a key.</para>
        /// </summary>
        /// <param name="value">
        /// Object.
        /// </param>
        public static void Set(object value)
        {
            // Keys by the short type name, so two types with the same name in different namespaces
            // share one entry.
            var name = value.GetType().Name;

            if (_dictionary.ContainsKey(name))
            {
                _dictionary[name] = value;
            }
            else
            {
                _dictionary.Add(name, value);
            }
        }

        public static void Remove(string key)
        {
            _dictionary.Remove(key);
        }

        public static void Remove<T>()
        {
            _dictionary.Remove(typeof(T).Name);
        }

        public static object Get(string key)
        {
            if (_dictionary.ContainsKey(key))
            {
                return _dictionary[key];
            }

            return null;
        }

        /// <summary>
        /// A missing key gives default(T); a stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        public static T Get<T>(string key)
        {
            if (_dictionary.ContainsKey(key))
            {
                return (T)_dictionary[key];
            }

            return default(T);
        }

        /// <summary>
        /// Returns value based on the type name - uses type name as a key.
        /// </summary>
        /// <typeparam name="T">
        /// Type.
        /// </typeparam>
        /// <returns>
        /// Value or null.
        /// </returns>
        public static T Get<T>()
        {
            // For a value type this gives default(T), not null, when nothing is stored.
            return Get<T>(typeof(T).Name);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            // Matches on value type, not key, so values stored under any key are included.
            return _dictionary.Values.Where(item => item is T).Select(item => (T)item);
        }

        /// <summary>
        /// Gets object of type T with specified key, or creates new instance of type T and adds it to session with specified key.
        /// </summary>
        /// <typeparam name="T">Object type.</typeparam>
        /// <param name="key">Key.</param>
        /// <returns>Object value..</returns>
        public static T GetOrCreate<T>(string key) where T : new()
        {
            if (_dictionary.ContainsKey(key))
            {
                return (T)_dictionary[key];
            }

            var value = new T();

            Set(key, value);

            return value;
        }

        /// <summary>
        /// Gets object of type T with specified key, or creates new instance of type T and adds it to session with key T type name.
        /// </summary>
        /// <typeparam name="T">Object type.</typeparam>
        /// <returns>Object value.</returns>
        public static T GetOrCreate<T>() where T : new()
        {
            // For value types default(T) is never null, so a new instance is never created; the
            // null check only works for reference types.
            var obj = Get<T>(typeof(T).Name);

            if (obj == null)
            {
                obj = new T();

                Set(typeof(T).Name, obj);
            }

            return obj;
        }

        public static bool Contains(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns true for a present key even though the cast can throw when the stored type
        /// differs.
        /// </summary>
        public static bool Contains<T>(string key, out T value)
        {
            if (_dictionary.ContainsKey(key))
            {
                value = (T)_dictionary[key];

                return true;
            }

            value = default(T);

            return false;
        }

        public static void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// Created lazily on first access; the indexer is stateless and just forwards to Get and
        /// Set.
        /// </summary>
        public static SessionKeysIndexer Keys
        {
            get
            {
                return _indexer ?? (_indexer = new SessionKeysIndexer());
            }
        }

        public static int Count => _dictionary.Count;

        public sealed class SessionKeysIndexer
        {
            public object this[string key]
            {
                get { return Get(key); }
                set { Set(key, value); }
            }
        }

        /// <summary>
        /// When selection is disabled this always returns today and ignores any stored value.
        /// </summary>
        public static DateTime BusinessDay
        {
            get
            {
                if (ApplicationData.Instance.IsBusinessDaySelectionEnabled)
                {
                    if (Contains("BUSINESS_DAY"))
                    {
                        return Get<DateTime>("BUSINESS_DAY");
                    }
                    else
                    {
                        // Stores today on first read so later reads keep that date after midnight
                        // passes.
                        Set("BUSINESS_DAY", DateTime.Today);

                        return DateTime.Today;
                    }
                }

                return DateTime.Today;
            }
            set
            {
                Set("BUSINESS_DAY", value);
            }
        }

        /// <summary>
        /// An unset flag reads as false.
        /// </summary>
        public static bool IsFirstRun
        {
            get { return Get<bool>("FirstRun"); }
            set { Set("FirstRun", value); }
        }
    }
}
