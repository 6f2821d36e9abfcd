/*
 * Defines the tokens that can be used in report email text and exposes them as a list built by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

internal class ReportPlaceholders
{
    private static List<string> placeholders;
    internal const string TotalPlaceholder = "{total}";
    internal const string TotalRefundsPlaceholder = "{total_refunds}";
    internal const string UsersPlaceholder = "{users}";
    internal const string PaymentsPlaceholder = "{payments}";
    internal const string SalesCountPlaceholder = "{sales_count}";
    internal const string RefundsCountPlaceholder = "{refunds_count}";
    internal const string DatePlaceholder = "{date}";
    internal const string TimePlaceholder = "{time}";
    internal const string ReportTypePlaceholder = "{report_type}";

    internal static List<string> Placeholders
    {
        get
        {
            // The list is built on first read and cached in the static field for later reads.
            if (ReportPlaceholders.placeholders == null)
                ReportPlaceholders.placeholders = ReportPlaceholders.GetConstants<string>();
            return ReportPlaceholders.placeholders;
        }
    }

    /// <summary>
    /// Keeps only const fields (literal and not init-only) of type T, so every const string here,
    /// all nine placeholders, ends up in the list. A new const string is picked up automatically.
    /// GetFields does not guarantee any particular order.
    /// </summary>
    private static List<T> GetConstants<T>()
    {
        return typeof(ReportPlaceholders).GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Where<FieldInfo>((Func<FieldInfo, bool>)(fieldInfo =>
        {
            if (!fieldInfo.IsLiteral || fieldInfo.IsInitOnly)
                return false;
            return fieldInfo.FieldType == typeof(T);
        })).Select<FieldInfo, T>((Func<FieldInfo, T>)(fieldInfo => (T)fieldInfo.GetRawConstantValue())).ToList<T>();
    }
}
