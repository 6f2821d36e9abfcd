/*
 * Extension readers for SQLite rows: each passes the record and column index unchanged to the
 * same-named method of Brinevex.Data's DataRecordExtensions.
 */
using System;
using System.Data;

namespace Brinevex.Data.SQLite
{
    /// <summary>
    /// The column readers of <see cref="Brinevex.Data.DataRecordExtensions"/>, for SQLite rows.
    /// </summary>
    public static class DataRecordExtensions
    {
        /// <summary>
        /// The Data. prefix is needed, because the bare class name would bind to this class and the
        /// call would recurse into itself.
        /// </summary>
        public static string GetNullableString(this IDataRecord record, int i) => Data.DataRecordExtensions.GetNullableString(record, i);

        public static int? GetNullableInt32(this IDataRecord record, int i) => Data.DataRecordExtensions.GetNullableInt32(record, i);

        public static DateTime? GetNullableDateTime(this IDataRecord record, int i) => Data.DataRecordExtensions.GetNullableDateTime(record, i);

        public static decimal GetDecimalOrZero(this IDataRecord record, int i) => Data.DataRecordExtensions.GetDecimalOrZero(record, i);

        public static T GetValueOrDefault<T>(this IDataRecord record, int i) => Data.DataRecordExtensions.GetValueOrDefault<T>(record, i);
    }
}
