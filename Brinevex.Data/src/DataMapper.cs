/*
 * Convert is the single path from a raw column value to a .NET type, used for scalars and for each
 * property. Read chooses per target type between taking the first column and filling properties by
 * column name. Writable, Id and Columns pick the properties that EntityRepository reads to build
 * its insert statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Brinevex.Data
{
    /// <summary>
    /// Converts column values and builds objects from rows: a plain type (number, text, date...)
    /// is read from the first column, any other type gets each column in the property of the same
    /// name, in any case.
    /// </summary>
    internal static class DataMapper
    {
        internal static bool IsPlain(Type type)
        {
            // Unwrapping Nullable makes int? count as plain just like int.
            type = Nullable.GetUnderlyingType(type) ?? type;

            // Object counts as plain, so Read<object> returns each row's first column as it comes.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(object);
        }

        internal static T Convert<T>(object value)
        {
            return (T)Convert(value, typeof(T));
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                // Convert<int>(DBNull) gives 0 and Convert<bool>(null) gives false, while int?,
                // string and other reference types give null.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            // A value already of the target type is returned as it is, with no conversion.
            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            // The remaining steps convert to the underlying type, so int? is handled as int.
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type.IsEnum)
            {
                // The value is first brought to the enum's integer type, so a long 2 fits an
                // int-based enum; an undefined number still gives an enum value rather than an
                // error.
                return Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }

            if (type == typeof(Guid))
            {
                // A Guid comes from 16 raw bytes or from its text form.
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            }

            if (type == typeof(TimeSpan))
            {
                // A DateTime value gives its time of day; text such as "01:30:00" is parsed as 1
                // hour 30 minutes.
                return value is DateTime date ? date.TimeOfDay : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }

            // Invariant culture makes the text "1.5" read as 1.5 on any machine; a value that
            // cannot be converted throws.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static List<T> Read<T>(IDataReader reader)
        {
            var result = new List<T>();

            // For a plain type only the first column is read, and any other columns are ignored.
            if (IsPlain(typeof(T)))
            {
                while (reader.Read())
                {
                    result.Add(Convert<T>(reader.GetValue(0)));
                }

                return result;
            }

            // Columns are matched to properties once, before any rows are read; a column with no
            // property leaves a null slot.
            var properties = Enumerable.Range(0, reader.FieldCount).Select(i => Property(typeof(T), reader.GetName(i))).ToArray();

            while (reader.Read())
            {
                // True lets a non-public parameterless constructor be used; a type without any
                // parameterless constructor throws here.
                var item = (T)Activator.CreateInstance(typeof(T), true);

                for (var i = 0; i < properties.Length; i++)
                {
                    var value = reader.GetValue(i);

                    // A NULL bound for a non-nullable value property is skipped, so the property
                    // keeps the value its constructor gave it.
                    if (properties[i] != null && !(value is DBNull && properties[i].PropertyType.IsValueType && Nullable.GetUnderlyingType(properties[i].PropertyType) == null))
                    {
                        properties[i].SetValue(item, Convert(value, properties[i].PropertyType));
                    }
                }

                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// The properties an insert writes: readable and writable, of a plain type other than
        /// object, except Id.
        /// </summary>
        internal static PropertyInfo[] Columns(Type type)
        {
            // Object is left out even though IsPlain accepts it.
            return Writable(type).Where(p => p.CanRead && p.PropertyType != typeof(object) && IsPlain(p.PropertyType) && p.Name != "Id").ToArray();
        }

        internal static PropertyInfo Id(Type type)
        {
            // Id is matched with exact case, unlike column names in Property.
            return Writable(type).FirstOrDefault(p => p.Name == "Id");
        }

        private static PropertyInfo Property(Type type, string name)
        {
            // When two properties differ only in case, the first one found is used.
            return Writable(type).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<PropertyInfo> Writable(Type type)
        {
            // Indexers and read-only properties are left out.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0);
        }
    }
}
