/*
 * Each reader takes a column index. All but the string and date readers pass the raw value to
 * DataMapper.Convert, so they take its conversions.
 */
using System;
using System.Data;
using System.Globalization;

namespace Brinevex.Data
{
    /// <summary>
    /// Column readers that give null, zero or the default for a NULL column.
    /// </summary>
    public static class DataRecordExtensions
    {
        public static string GetNullableString(this IDataRecord record, int i)
        {
            // Any column type is turned into text, using invariant culture so that 1.5 gives
            // "1.5".
            return record.IsDBNull(i) ? null : Convert.ToString(record.GetValue(i), CultureInfo.InvariantCulture);
        }

        public static int? GetNullableInt32(this IDataRecord record, int i)
        {
            return record.GetValueOrDefault<int?>(i);
        }

        public static DateTime? GetNullableDateTime(this IDataRecord record, int i)
        {
            return record.IsDBNull(i) ? (DateTime?)null : record.GetDateTime(i);
        }

        public static decimal GetDecimalOrZero(this IDataRecord record, int i)
        {
            return record.GetValueOrDefault<decimal>(i);
        }

        /// <summary>
        /// A value that cannot be converted throws rather than giving the default.
        /// </summary>
        public static T GetValueOrDefault<T>(this IDataRecord record, int i)
        {
            return DataMapper.Convert<T>(record.GetValue(i));
        }
    }
}
